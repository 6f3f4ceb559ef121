/* Stand-in for the part of Windows' kernel32.dll that TARS_Config calls, for Linux, which has
   none: the private-profile (INI file) functions of PluginSettings and Program's AttachConsole.
   src/App.config maps kernel32.dll to this library under Mono, which passes strings as UTF-8
   char* (CharSet.Auto is ANSI there) and a StringBuilder as a char* buffer.
   Section and key names match without regard to case or surrounding blanks; files are written
   with CR/LF line ends. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    char **line;
    int n;
} Ini;

static void ini_read(const char *file, Ini *ini)
{
    FILE *f = fopen(file, "rb");
    char *buf = NULL;
    size_t cap = 0;

    ini->line = NULL;
    ini->n = 0;
    if (!f)
        return;
    while (getline(&buf, &cap, f) >= 0)
    {
        buf[strcspn(buf, "\r\n")] = 0;
        ini->line = realloc(ini->line, (ini->n + 1) * sizeof(char *));
        ini->line[ini->n++] = strdup(buf);
    }
    free(buf);
    fclose(f);
}

static int ini_write(const char *file, Ini *ini)
{
    FILE *f = fopen(file, "wb");
    int i;

    if (!f)
        return 0;
    for (i = 0; i < ini->n; i++)
        fprintf(f, "%s\r\n", ini->line[i]);
    fclose(f);
    return 1;
}

static void ini_free(Ini *ini)
{
    while (ini->n > 0)
        free(ini->line[--ini->n]);
    free(ini->line);
}

static void insert(Ini *ini, int at, char *line)
{
    ini->line = realloc(ini->line, (ini->n + 1) * sizeof(char *));
    memmove(ini->line + at + 1, ini->line + at, (ini->n - at) * sizeof(char *));
    ini->line[at] = line;
    ini->n++;
}

static void drop(Ini *ini, int at)
{
    free(ini->line[at]);
    memmove(ini->line + at, ini->line + at + 1, (ini->n - at - 1) * sizeof(char *));
    ini->n--;
}

static char *join(const char *a, const char *b, const char *c)
{
    char *s = malloc(strlen(a) + strlen(b) + strlen(c) + 1);
    sprintf(s, "%s%s%s", a, b, c);
    return s;
}

/* Whether the len characters at s, less surrounding blanks, are name. */
static int same(const char *name, const char *s, size_t len)
{
    while (len > 0 && isspace((unsigned char)*s))
        s++, len--;
    while (len > 0 && isspace((unsigned char)s[len - 1]))
        len--;
    return strlen(name) == len && strncasecmp(name, s, len) == 0;
}

static int is_header(const char *line)
{
    while (isspace((unsigned char)*line))
        line++;
    return *line == '[';
}

/* The index of the section's header line, or -1. */
static int find_section(Ini *ini, const char *section)
{
    int i;
    for (i = 0; i < ini->n; i++)
    {
        char *s = strchr(ini->line[i], '['), *e = s ? strchr(s, ']') : NULL;
        if (is_header(ini->line[i]) && e && same(section, s + 1, e - s - 1))
            return i;
    }
    return -1;
}

/* One past the last line of the section whose header is at sec. */
static int section_end(Ini *ini, int sec)
{
    int i = sec + 1;
    while (i < ini->n && !is_header(ini->line[i]))
        i++;
    return i;
}

/* The index of the line that sets key in the section whose header is at sec, or -1. */
static int find_key(Ini *ini, int sec, const char *key)
{
    int i, end = section_end(ini, sec);
    for (i = sec + 1; i < end; i++)
    {
        char *eq = strchr(ini->line[i], '=');
        if (eq && same(key, ini->line[i], eq - ini->line[i]))
            return i;
    }
    return -1;
}

/* Copies the key's value, or def when file, section or key is absent, into ret: at most size - 1
   characters and a terminating 0. Returns how many characters it copied. */
int GetPrivateProfileStringW(const char *app, const char *key, const char *def, char *ret, int size,
                             const char *file)
{
    Ini ini;
    const char *value = def ? def : "";
    int sec, k, n = 0;

    ini_read(file, &ini);
    if ((sec = find_section(&ini, app)) >= 0 && (k = find_key(&ini, sec, key)) >= 0)
    {
        char *v = strchr(ini.line[k], '=') + 1, *e = v + strlen(v);
        while (isspace((unsigned char)*v))
            v++;
        while (e > v && isspace((unsigned char)e[-1]))
            *--e = 0;
        value = v;
    }
    if (size > 0)
    {
        n = strlen(value) < (size_t)size ? (int)strlen(value) : size - 1;
        memcpy(ret, value, n);
        ret[n] = 0;
    }
    ini_free(&ini);
    return n;
}

/* The leading decimal number of the key's value, or def when the key is absent or empty. */
unsigned int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char buf[64];
    if (GetPrivateProfileStringW(app, key, "", buf, sizeof buf, file) == 0)
        return def;
    return (unsigned int)strtol(buf, NULL, 10);
}

/* Sets key=str, creating file and section as needed; a null str deletes the key. */
int WritePrivateProfileStringW(const char *app, const char *key, const char *str, const char *file)
{
    Ini ini;
    int sec, k, ok;

    ini_read(file, &ini);
    sec = find_section(&ini, app);
    k = sec < 0 ? -1 : find_key(&ini, sec, key);
    if (str == NULL)
    {
        if (k >= 0)
            drop(&ini, k);
    }
    else if (k >= 0)
    {
        free(ini.line[k]);
        ini.line[k] = join(key, "=", str);
    }
    else
    {
        if (sec < 0)
        {
            insert(&ini, ini.n, join("[", app, "]"));
            sec = ini.n - 1;
        }
        insert(&ini, section_end(&ini, sec), join(key, "=", str));
    }
    ok = ini_write(file, &ini);
    ini_free(&ini);
    return ok;
}

/* Replaces the section's lines with str, a single key=value line; "" leaves the section empty. */
int WritePrivateProfileSectionW(const char *app, const char *str, const char *file)
{
    Ini ini;
    int sec, ok;

    ini_read(file, &ini);
    if ((sec = find_section(&ini, app)) < 0)
    {
        insert(&ini, ini.n, join("[", app, "]"));
        sec = ini.n - 1;
    }
    while (section_end(&ini, sec) > sec + 1)
        drop(&ini, sec + 1);
    if (str && *str)
        insert(&ini, sec + 1, strdup(str));
    ok = ini_write(file, &ini);
    ini_free(&ini);
    return ok;
}

/* The program's output reaches standard output already; there is no console to attach. */
int AttachConsole(int process)
{
    (void)process;
    return 0;
}
