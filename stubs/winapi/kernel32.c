/* Stand-in for the ini functions of the Windows API's kernel32, built as libkernel32.so:
   GetPrivateProfileString and WritePrivateProfileString read and write ini files as Windows
   does. Section and key names are found whatever their case, and a backslash in a path is read
   as a separator. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a section and a key of it lie in the text, as offsets; -1 where missing. */
struct place
{
    long section_end; /* after the last line of the section that is not blank */
    long key_start, key_end; /* the key's whole line */
    long value_start, value_end;
};

/* The file's text, with the path (its backslashes made slashes) left in path; NULL when unreadable. */
static char *load(const char *file, char *path, size_t *length)
{
    FILE *f;
    char *text;
    long size;
    size_t i;
    for (i = 0; file[i] && i < 4095; i++)
        path[i] = file[i] == '\\' ? '/' : file[i];
    path[i] = 0;
    *length = 0;
    if (!(f = fopen(path, "rb")))
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = malloc(size + 1);
    *length = fread(text, 1, size, f);
    text[*length] = 0;
    fclose(f);
    return text;
}

static int blank(char c)
{
    return c == ' ' || c == '\t' || c == '\r';
}

/* Whether the text from start to end, blanks around it left out, is name whatever its case. */
static int same(const char *name, const char *start, const char *end)
{
    while (start < end && blank(*start))
        start++;
    while (end > start && blank(end[-1]))
        end--;
    return (size_t)(end - start) == strlen(name) && strncasecmp(name, start, end - start) == 0;
}

/* The first section of that name, and the first line of it with that key. */
static struct place find(const char *text, const char *section, const char *key)
{
    struct place p = { -1, -1, -1, -1, -1 };
    int inside = 0;
    const char *line = strncmp(text, "\xEF\xBB\xBF", 3) == 0 ? text + 3 : text;
    while (*line)
    {
        const char *end = strchr(line, '\n'), *start = line, *next, *mark;
        if (!end)
            end = line + strlen(line);
        next = *end ? end + 1 : end;
        while (start < end && blank(*start))
            start++;
        if (*start == '[')
        {
            mark = memchr(start, ']', end - start);
            inside = p.section_end < 0 && mark && same(section, start + 1, mark);
            if (inside)
                p.section_end = next - text;
        }
        else if (inside && start < end)
        {
            p.section_end = next - text;
            mark = memchr(start, '=', end - start);
            if (mark && p.key_start < 0 && same(key, start, mark))
            {
                p.key_start = line - text;
                p.key_end = next - text;
                p.value_start = mark + 1 - text;
                p.value_end = end - text;
            }
        }
        line = next;
    }
    return p;
}

/* Copies the key's value, blanks and surrounding quotes left out, or else the default, cut to the
   buffer's size; returns the number of characters copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{
    char path[4096];
    size_t length, n;
    char *text = load(file, path, &length);
    const char *value = def ? def : "";
    struct place p;
    if (size <= 0)
    {
        free(text);
        return 0;
    }
    if (text && (p = find(text, section, key)).key_start >= 0)
    {
        const char *start = text + p.value_start, *end = text + p.value_end;
        while (start < end && blank(*start))
            start++;
        while (end > start && blank(end[-1]))
            end--;
        if (end - start >= 2 && (*start == '"' || *start == '\'') && end[-1] == *start)
        {
            start++;
            end--;
        }
        value = start;
        n = end - start;
    }
    else
    {
        n = strlen(value);
        while (n > 0 && value[n - 1] == ' ')
            n--;
    }
    if (n > (size_t)size - 1)
        n = size - 1;
    memcpy(buffer, value, n);
    buffer[n] = 0;
    free(text);
    return (int)n;
}

/* Sets the key's value; the key, the section and the file are added when missing. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char path[4096];
    size_t length;
    char *text = load(file, path, &length);
    struct place p;
    FILE *f;
    if (!text)
        text = calloc(1, 1);
    p = find(text, section, key);
    if (!(f = fopen(path, "wb")))
    {
        free(text);
        return 0;
    }
    if (p.key_start >= 0)
    {
        fwrite(text, 1, p.key_start, f);
        fprintf(f, "%s=%s\r\n", key, value);
        fputs(text + p.key_end, f);
    }
    else if (p.section_end >= 0)
    {
        fwrite(text, 1, p.section_end, f);
        if (text[p.section_end - 1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "%s=%s\r\n", key, value);
        fputs(text + p.section_end, f);
    }
    else
    {
        fputs(text, f);
        if (length > 0 && text[length - 1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    }
    fclose(f);
    free(text);
    return 1;
}
