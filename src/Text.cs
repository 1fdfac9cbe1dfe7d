/*
 * A scene object that holds a text string, an optional color and a target object. The color stays
 * null unless a hex value is supplied.
 */
namespace Vector_Functions_3D
{
    public class Text : Object3D
    {
        public Text() : this(null)
        {
        }

        public Color color = null;

        public string text = null;

        public Object3D target = null;

        public Text(int? hex)
        {
            if (hex.HasValue)
            {
                color = new Color(hex.Value);
            }
        }

        public Text(string text, int? hex)
        {
            if (hex.HasValue)
            {
                color = new Color(hex.Value);
            }
            this.text = text;
        }
    }
}
