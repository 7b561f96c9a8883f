namespace RALTAVIK.Base
{
    /// <summary>
    /// Word基本操作接口，由LZWordForAspose实现
    /// </summary>
    public interface ILZWord
    {
    }
}
