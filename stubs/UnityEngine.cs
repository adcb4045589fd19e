// Stand-in for Unity's engine types: only the members that the mod calls, as plain data.
namespace UnityEngine
{
    public readonly record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color clear => new(0, 0, 0, 0);
        public static Color white => new(1, 1, 1);
    }

    public readonly record struct Vector2(float x, float y);

    public readonly record struct Rect(float x, float y, float width, float height)
    {
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public enum FontStyle { Normal, Bold }
}
