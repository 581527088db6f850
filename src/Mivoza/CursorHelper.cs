/*
 * Two static cursor entry points whose bodies are empty; calling them changes nothing.
 */
using UnityEngine;

namespace Mivoza
{
    public class CursorHelper
    {
        public static void HandPointer()
        {
        }
    
        public static void StandardArrow()
        {
        }
    }
}
