/* Stand-in for the native "xlsx" library that 003_GalriVia/src/Xlsx.cs imports (DllImport "xlsx"),
 * which can't be had here: the entry points GalriVia calls, handing on to Debian's libxlsxwriter.
 * Built by xlsx.targets into libxlsx.so. Cells are written in call order: each cell call fills the
 * next column of the current row, worksheet_row starts the next row. The workbook is written at
 * the scratch path given to workbook_new, then moved to the file given to workbook_finish. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#define workbook_new lxw_unused_workbook_new /* libxlsxwriter's own, unused: ours takes its name */
#include <xlsxwriter.h>
#undef workbook_new

typedef struct { lxw_workbook *wb; char *path; lxw_format **fmt; uint32_t nfmt; } book;
typedef struct { book *b; lxw_worksheet *ws; lxw_row_t row; lxw_col_t col; } sheet;

book *workbook_new(const char *path, const char *author, uint8_t compact)
{
    lxw_workbook_options o = { .constant_memory = compact };
    lxw_doc_properties p = { .author = (char *)author };
    book *b = calloc(1, sizeof *b);
    b->path = strdup(path);
    b->wb = workbook_new_opt(path, &o);
    workbook_set_properties(b->wb, &p);
    return b;
}

/* A number format; 0 stands for the default format. */
uint32_t format_new(book *b, const char *num_format)
{
    lxw_format *f = workbook_add_format(b->wb);
    format_set_num_format(f, num_format);
    b->fmt = realloc(b->fmt, (b->nfmt + 1) * sizeof *b->fmt);
    b->fmt[b->nfmt++] = f;
    return b->nfmt;
}

/* The header rows stay in view (frozen). NULL when the sheet can't be added (e.g. a bad name). */
sheet *worksheet_new(book *b, const char *title, uint32_t header_rows)
{
    lxw_worksheet *ws = workbook_add_worksheet(b->wb, title);
    sheet *s;
    if (!ws)
        return NULL;
    if (header_rows)
        worksheet_freeze_panes(ws, header_rows, 0);
    s = calloc(1, sizeof *s);
    s->b = b;
    s->ws = ws;
    return s;
}

uint8_t workbook_cell_txt(book *b, sheet *s, const char *value)
{
    (void)b;
    if (!s)
        return 0;
    return worksheet_write_string(s->ws, s->row, s->col++, value, NULL) == LXW_NO_ERROR;
}

/* The number comes as text; what doesn't read wholly as a number is kept as text. */
uint8_t worksheet_cell_num(sheet *s, const char *value, uint32_t style)
{
    lxw_format *f;
    char *end;
    double d;
    if (!s)
        return 0;
    f = style && style <= s->b->nfmt ? s->b->fmt[style - 1] : NULL;
    d = strtod(value, &end);
    if (end == value || *end)
        return worksheet_write_string(s->ws, s->row, s->col++, value, f) == LXW_NO_ERROR;
    return worksheet_write_number(s->ws, s->row, s->col++, d, f) == LXW_NO_ERROR;
}

uint8_t worksheet_row(sheet *s)
{
    if (!s)
        return 0;
    s->row++;
    s->col = 0;
    return 1;
}

/* The sheet's cells stay in the workbook; only this handle goes. */
uint8_t worksheet_finish(sheet *s)
{
    free(s);
    return 1;
}

static int move(const char *from, const char *to)
{
    char buf[65536];
    size_t n;
    int ok;
    FILE *in, *out;
    if (rename(from, to) == 0)
        return 1;
    in = fopen(from, "rb");
    out = in ? fopen(to, "wb") : NULL;
    ok = out != NULL;
    while (ok && (n = fread(buf, 1, sizeof buf, in)) > 0)
        ok = fwrite(buf, 1, n, out) == n;
    if (out && fclose(out))
        ok = 0;
    if (in)
        fclose(in);
    return ok;
}

/* Writes the workbook and moves it to file; the handle is freed. 1 on success. */
uint8_t workbook_finish(book *b, const char *file)
{
    uint8_t ok = workbook_close(b->wb) == LXW_NO_ERROR && move(b->path, file);
    remove(b->path);
    free(b->fmt);
    free(b->path);
    free(b);
    return ok;
}
