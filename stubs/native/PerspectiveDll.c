/*
 * Stand-in for PerspectiveDll, the product's native perspective warp (GetPerspective,
 * declared in BrilatorPainter/src/Tools/TransformTool.cs, cdecl). The real library is not
 * in the repository. This plain replacement maps the whole content surface onto the
 * destination quad by inverse projective mapping with bilinear sampling (alpha included) and
 * blends the result over the work surface.
 *
 * Surfaces are 32-bit B,G,R,A with straight alpha; width/height in pixels, stride in bytes.
 * quad holds x0,y0 .. x3,y3: the corners the content's top-left, top-right, bottom-right and
 * bottom-left go to (TransformTool.GetPerspectivePoint, path points 0..3).
 */
#include <math.h>
#include <stddef.h>
#include <stdint.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

static uint8_t to_byte(double v)
{
    return (uint8_t)(v < 0 ? 0 : (v > 255 ? 255 : v + 0.5));
}

EXPORT void GetPerspective(uint8_t *workSurface, int width, int height, int stride,
                           const uint8_t *contentSurface, int swidth, int sheight, int sstride,
                           const double *quad)
{
    if (!workSurface || !contentSurface || !quad || swidth <= 0 || sheight <= 0)
        return;

    /* Unit square -> quad (Heckbert): x = (a u + b v + c) / (g u + h v + 1), y likewise. */
    double x0 = quad[0], y0 = quad[1], x1 = quad[2], y1 = quad[3];
    double x2 = quad[4], y2 = quad[5], x3 = quad[6], y3 = quad[7];
    double sx = x0 - x1 + x2 - x3, sy = y0 - y1 + y2 - y3;
    double a, b, c, d, e, f, g, h;
    if (sx == 0 && sy == 0) {
        a = x1 - x0; b = x2 - x1; c = x0;
        d = y1 - y0; e = y2 - y1; f = y0;
        g = 0; h = 0;
    } else {
        double dx1 = x1 - x2, dx2 = x3 - x2, dy1 = y1 - y2, dy2 = y3 - y2;
        double den = dx1 * dy2 - dx2 * dy1;
        if (den == 0)
            return;
        g = (sx * dy2 - dx2 * sy) / den;
        h = (dx1 * sy - sx * dy1) / den;
        a = x1 - x0 + g * x1; b = x3 - x0 + h * x3; c = x0;
        d = y1 - y0 + g * y1; e = y3 - y0 + h * y3; f = y0;
    }

    /* Quad -> unit square: the adjugate of [[a b c][d e f][g h 1]]. */
    double A = e - f * h, B = c * h - b, C = b * f - c * e;
    double D = f * g - d, E = a - c * g, F = c * d - a * f;
    double G = d * h - e * g, H = b * g - a * h, I = a * e - b * d;
    if (I == 0 && G == 0 && H == 0)
        return;

    double minx = fmin(fmin(x0, x1), fmin(x2, x3)), maxx = fmax(fmax(x0, x1), fmax(x2, x3));
    double miny = fmin(fmin(y0, y1), fmin(y2, y3)), maxy = fmax(fmax(y0, y1), fmax(y2, y3));
    int bx0 = (int)floor(minx), by0 = (int)floor(miny);
    int bx1 = (int)ceil(maxx) + 1, by1 = (int)ceil(maxy) + 1;
    if (bx0 < 0) bx0 = 0;
    if (by0 < 0) by0 = 0;
    if (bx1 > width) bx1 = width;
    if (by1 > height) by1 = height;

    for (int py = by0; py < by1; py++) {
        uint8_t *drow = workSurface + (ptrdiff_t)py * stride;
        for (int px = bx0; px < bx1; px++) {
            double X = px + 0.5, Y = py + 0.5;
            double w = G * X + H * Y + I;
            if (w == 0)
                continue;
            double u = (A * X + B * Y + C) / w;
            double v = (D * X + E * Y + F) / w;
            if (g * u + h * v + 1 <= 0)
                continue;

            /* Bilinear sample at content position (u*swidth, v*sheight); texels outside the
             * content count as transparent, which softens the quad's edges. */
            double tx = u * swidth - 0.5, ty = v * sheight - 0.5;
            if (tx <= -1 || ty <= -1 || tx >= swidth || ty >= sheight)
                continue;
            int ix = (int)floor(tx), iy = (int)floor(ty);
            double fx = tx - ix, fy = ty - iy;
            double acc[4] = { 0, 0, 0, 0 }; /* premultiplied B, G, R and A */
            for (int k = 0; k < 4; k++) {
                int qx = ix + (k & 1), qy = iy + (k >> 1);
                if (qx < 0 || qy < 0 || qx >= swidth || qy >= sheight)
                    continue;
                double wk = ((k & 1) ? fx : 1 - fx) * ((k >> 1) ? fy : 1 - fy);
                const uint8_t *s = contentSurface + (ptrdiff_t)qy * sstride + 4 * qx;
                double sa = s[3] * wk;
                acc[0] += s[0] * sa;
                acc[1] += s[1] * sa;
                acc[2] += s[2] * sa;
                acc[3] += sa;
            }
            if (acc[3] <= 0)
                continue;

            /* Source over destination, straight alpha. */
            uint8_t *dp = drow + 4 * px;
            double sa = acc[3] / 255.0;
            double da = dp[3] / 255.0;
            double kd = da * (1 - sa);
            double oa = sa + kd;
            for (int ch = 0; ch < 3; ch++)
                dp[ch] = to_byte((acc[ch] / 255.0 + dp[ch] * kd) / oa);
            dp[3] = to_byte(oa * 255);
        }
    }
}
