/*
 * Stand-in for Painting.dll, the product's native brush engine (the "old engine" that
 * BrilatorPainter/src/Painting/Painter.cs calls through DllImport("Painting.dll")).
 * The real library is not in the repository. This plain replacement only keeps the brush,
 * canvas surface and paper it is handed, stamps one round dab of the brush colour per
 * StrokePoint and reports the rectangle the stroke touched. It is not the product's renderer.
 *
 * Contract taken from Painter.cs:
 *   BrushDef       sequential class passed by reference; Color/SecondColor packed
 *                  A<<24 | B<<16 | G<<8 | R (Painter.ToAbgr); Size is the dab diameter in
 *                  pixels, MinSizePercent (0..1) the share of Size at no pressure, Flow (0..1)
 *                  the dab opacity.
 *   NativeSurface  by value: W, H, Pitch (bytes per row), Pixels (32-bit B,G,R,A, straight alpha).
 *   RECT           MyLib.Pix32.Gdi.RECT (left, top, right, bottom), returned by value.
 *   bool           marshalled as a 4-byte BOOL.
 * Calling convention: DllImport default (Winapi = __stdcall on Windows, cdecl elsewhere).
 */
#include <math.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define API __stdcall
#else
#define EXPORT __attribute__((visibility("default")))
#define API
#endif

typedef struct {
    int TipType;
    int BlendType;
    int DabType;
    int Color;
    int SecondColor;
    float Grain;
    float Size;
    float MinSizePercent;
    float Flow;
    float MinFlowPercent;
    float Spacing;
    float MinSpacing;
    float HJitter;
    float SJitter;
    float VJitter;
    float SizeJitter;
    float Shatter;
    float AngleJitter;
    float Threshold;
    void *DabImage;
} BrushDef;

typedef struct {
    int W, H;
    int Pitch;
    uint8_t *Pixels;
} NativeSurface;

typedef struct {
    int left, top, right, bottom;
} DirtyRect;

typedef struct {
    BrushDef brush;
    int hasBrush;
    NativeSurface canvas;
    void *paper;
    int preserveAlpha;
    DirtyRect dirty;
} Engine;

EXPORT void *API CreateBrushEngine(void)
{
    return calloc(1, sizeof(Engine));
}

EXPORT void API DestroyBrushEngine(void *engine)
{
    free(engine);
}

EXPORT DirtyRect API GetDirtyRect(void *engine)
{
    DirtyRect none = { 0, 0, 0, 0 };
    return engine ? ((Engine *)engine)->dirty : none;
}

EXPORT void API SetBrush(void *engine, const BrushDef *brush)
{
    Engine *e = (Engine *)engine;
    if (!e || !brush)
        return;
    e->brush = *brush;
    /* The caller deletes the dab bitmap right after this call; no handle is kept. */
    e->brush.DabImage = NULL;
    e->hasBrush = 1;
}

EXPORT void API SetPreserveAlpha(void *engine, int preserve)
{
    if (engine)
        ((Engine *)engine)->preserveAlpha = preserve;
}

EXPORT void API SetCanvasSurface(void *engine, NativeSurface surf)
{
    if (engine)
        ((Engine *)engine)->canvas = surf;
}

EXPORT void API SetPaper(void *engine, void *hBitmap)
{
    if (engine)
        ((Engine *)engine)->paper = hBitmap;
}

EXPORT void API BeginStroke(void *engine)
{
    Engine *e = (Engine *)engine;
    if (!e)
        return;
    e->dirty.left = e->dirty.top = e->dirty.right = e->dirty.bottom = 0;
}

static float clamp01(float v)
{
    return v < 0 ? 0 : (v > 1 ? 1 : v);
}

static uint8_t to_byte(float v)
{
    return (uint8_t)(v < 0 ? 0 : (v > 255 ? 255 : v + 0.5f));
}

EXPORT void API StrokePoint(void *engine, float x, float y, float p)
{
    Engine *e = (Engine *)engine;
    if (!e || !e->hasBrush || !e->canvas.Pixels)
        return;

    const BrushDef *b = &e->brush;
    float pr = clamp01(p);
    float minShare = clamp01(b->MinSizePercent);
    float diameter = b->Size * (minShare + (1 - minShare) * pr);
    if (diameter < 1)
        diameter = 1;
    float radius = diameter / 2;

    uint32_t c = (uint32_t)b->Color;
    float cr = (float)(c & 0xFF);
    float cg = (float)((c >> 8) & 0xFF);
    float cb = (float)((c >> 16) & 0xFF);
    float alpha = clamp01(b->Flow) * (float)(c >> 24) / 255.0f;

    int x0 = (int)floorf(x - radius), y0 = (int)floorf(y - radius);
    int x1 = (int)ceilf(x + radius) + 1, y1 = (int)ceilf(y + radius) + 1;
    if (x0 < 0) x0 = 0;
    if (y0 < 0) y0 = 0;
    if (x1 > e->canvas.W) x1 = e->canvas.W;
    if (y1 > e->canvas.H) y1 = e->canvas.H;
    if (x0 >= x1 || y0 >= y1)
        return;

    for (int py = y0; py < y1; py++) {
        uint8_t *row = e->canvas.Pixels + (ptrdiff_t)py * e->canvas.Pitch;
        for (int px = x0; px < x1; px++) {
            float dx = px + 0.5f - x, dy = py + 0.5f - y;
            /* Full coverage inside the circle, a one-pixel soft rim at its edge. */
            float cover = clamp01(radius + 0.5f - sqrtf(dx * dx + dy * dy));
            float sa = alpha * cover;
            if (sa <= 0)
                continue;
            uint8_t *d = row + 4 * px; /* B, G, R, A */
            float da = d[3] / 255.0f;
            if (e->preserveAlpha) {
                d[0] = to_byte(d[0] + (cb - d[0]) * sa);
                d[1] = to_byte(d[1] + (cg - d[1]) * sa);
                d[2] = to_byte(d[2] + (cr - d[2]) * sa);
            } else {
                float oa = sa + da * (1 - sa);
                float kd = da * (1 - sa);
                d[0] = to_byte((cb * sa + d[0] * kd) / oa);
                d[1] = to_byte((cg * sa + d[1] * kd) / oa);
                d[2] = to_byte((cr * sa + d[2] * kd) / oa);
                d[3] = to_byte(oa * 255);
            }
        }
    }

    DirtyRect *r = &e->dirty;
    if (r->right <= r->left || r->bottom <= r->top) {
        r->left = x0; r->top = y0; r->right = x1; r->bottom = y1;
    } else {
        if (x0 < r->left) r->left = x0;
        if (y0 < r->top) r->top = y0;
        if (x1 > r->right) r->right = x1;
        if (y1 > r->bottom) r->bottom = y1;
    }
}

EXPORT void API EndStroke(void *engine)
{
    /* The stroke's dirty rectangle stays readable after the stroke ends. */
    (void)engine;
}
