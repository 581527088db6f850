/*
 * String extensions that wrap text in rich-text tags for bold, italic or colour, as used in
 * Server's console logs. Every colour method emits a color tag with "#" added in front, so Colour
 * takes the hex digits without "#".
 */
namespace Mivoza
{
    public static class Style
    {
        public static string Bold(this string input)
        {
            return "<b>" + input + "</b>";
        }

        public static string Italic(this string input)
        {
            return "<i>" + input + "</i>";
        }

        public static string Yellow(this string input)
        {
            return $"<color=#{"ffff55"}>{input}</color>";
        }

        public static string Green(this string input)
        {
            return $"<color=#{"00ff66"}>{input}</color>";
        }

        public static string Red(this string input)
        {
            return $"<color=#{"ff6655"}>{input}</color>";
        }

        public static string White(this string input)
        {
            return $"<color=#{"ffffff"}>{input}</color>";
        }

        public static string Colour(this string input, string hex)
        {
            return $"<color=#{hex}>{input}</color>";
        }
    }
}
