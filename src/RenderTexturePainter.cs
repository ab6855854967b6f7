using UnityEngine;

/// <summary>
/// A paint canvas on a scene object: a pixel texture spanning `size` units of the object's local
/// space, centred on it, and shown by the object's SpriteRenderer when it has one. Drawing strokes
/// the pen (or an eraser) from the last point to the pointer, EndDraw ends the stroke and
/// ClearCanvas empties the canvas.
/// </summary>
public class RenderTexturePainter : MonoBehaviour
{
    public enum PaintType
    {
        DrawLine,
        DrawColorfulLine,
    }

    public PaintType paintType = PaintType.DrawLine;
    public Color penColor = Color.black;
    /// <summary>
    /// Brush radius in local units.
    /// </summary>
    public float brushSize = 0.1f;
    public Vector2 size = new Vector2(4, 4);
    /// <summary>
    /// Pixels of a canvas that starts empty.
    /// </summary>
    public int width = 256;
    public int height = 256;
    /// <summary>
    /// What the canvas holds before anything is drawn, e.g. the hair a shaver cleans; its size
    /// is the canvas's. Empty when none.
    /// </summary>
    public Texture2D sourceTexture;

    private Texture2D _canvas;
    private int _startPaintedCount;
    private bool _isDrawing;
    private Vector2 _lastPixel;
    private float _strokeLength;

    void Start()
    {
        GetCanvas();
    }

    /// <summary>
    /// Strokes from the last point of the stroke to screenPos, seen through camera (the main
    /// camera when null). isErase clears the pixels instead of painting them.
    /// </summary>
    public void Drawing(Vector3 screenPos, Camera camera, bool isErase)
    {
        Texture2D canvas = GetCanvas();
        Vector3 world = (camera != null ? camera : Camera.main).ScreenToWorldPoint(screenPos);
        Vector3 local = transform.InverseTransformPoint(world);
        Vector2 pixel = new Vector2((local.x / size.x + 0.5f) * canvas.width, (local.y / size.y + 0.5f) * canvas.height);
        float radius = brushSize / size.x * canvas.width;

        // Stamps the brush every half radius along the way, so a fast move still draws a line.
        Vector2 from = _isDrawing ? _lastPixel : pixel;
        float distance = Vector2.Distance(from, pixel);
        int steps = Mathf.Max(1, Mathf.CeilToInt(distance / Mathf.Max(1f, radius / 2)));
        for (int i = 1; i <= steps; i++)
        {
            _strokeLength += distance / steps;
            Stamp(canvas, Vector2.Lerp(from, pixel, (float)i / steps), radius, isErase ? Color.clear : PenColor());
        }
        canvas.Apply();
        _lastPixel = pixel;
        _isDrawing = true;
    }

    public void EndDraw()
    {
        _isDrawing = false;
    }

    public void ClearCanvas()
    {
        Texture2D canvas = GetCanvas();
        canvas.SetPixels32(new Color32[canvas.width * canvas.height]);
        canvas.Apply();
    }

    /// <summary>
    /// How much of what the canvas started with has been erased, from 0 to 1.
    /// </summary>
    public float GetCleanRatio()
    {
        return 1f - (float)PaintedCount(GetCanvas()) / _startPaintedCount;
    }

    Color PenColor()
    {
        // The multicolour pen runs through the hues once every 200 pixels of stroke.
        if (paintType == PaintType.DrawColorfulLine)
        {
            return Color.HSVToRGB(_strokeLength / 200f % 1f, 1f, 1f);
        }
        return penColor;
    }

    void Stamp(Texture2D canvas, Vector2 center, float radius, Color color)
    {
        int r = Mathf.CeilToInt(radius);
        int cx = Mathf.RoundToInt(center.x);
        int cy = Mathf.RoundToInt(center.y);
        for (int y = cy - r; y <= cy + r; y++)
        {
            for (int x = cx - r; x <= cx + r; x++)
            {
                bool inside = x >= 0 && y >= 0 && x < canvas.width && y < canvas.height;
                if (inside && (x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius)
                {
                    canvas.SetPixel(x, y, color);
                }
            }
        }
    }

    int PaintedCount(Texture2D canvas)
    {
        int count = 0;
        foreach (Color32 pixel in canvas.GetPixels32())
        {
            if (pixel.a > 0)
            {
                count++;
            }
        }
        return count;
    }

    Texture2D GetCanvas()
    {
        if (_canvas == null)
        {
            if (sourceTexture != null)
            {
                _canvas = new Texture2D(sourceTexture.width, sourceTexture.height);
                _canvas.SetPixels32(sourceTexture.GetPixels32());
            }
            else
            {
                _canvas = new Texture2D(width, height);
            }
            _startPaintedCount = PaintedCount(_canvas);
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = Sprite.Create(_canvas, new Rect(0, 0, _canvas.width, _canvas.height), new Vector2(0.5f, 0.5f), _canvas.width / size.x);
            }
        }
        return _canvas;
    }
}
