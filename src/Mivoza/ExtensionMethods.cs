using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Mivoza
{
    public static class ExtensionMethods
    {
        public static float[] smoothDampFloats = new float[99];
        public static Vector3[] smoothDampVector3s = new Vector3[99];
        public static Vector2[] smoothDampVector2s = new Vector2[99];
        
        public static string SanitiseJoystickString(this string text)
        {
            var processedText = text.ToLower();
            if (processedText.Contains("joystick"))
            {
                processedText = processedText.Replace("joystick", "");
            }
            return processedText;
        }

        public static void Float(this Transform transform, int seed = -1)
        {
            Float(transform, Vector3.zero, seed: seed);
        }
        
        public static void Float(this Transform transform, Vector3 localPosition, float maxTranslation = 5f, float maxRotation = 2f, int seed = -1, bool useRotation = true)
        {
            if (seed == -1) seed = transform.GetHashCode();
            seed %= 100;
            var xProgress = Mathf.PerlinNoise(Time.time + seed, Time.time + seed * 2).Lerp(-maxTranslation, maxTranslation);
            var yProgress = Mathf.PerlinNoise(Time.time + seed * 3, Time.time + seed * 4).Lerp(-maxTranslation, maxTranslation);
            
            transform.localPosition = new Vector3(xProgress, yProgress) + localPosition;
            
            if(useRotation)
                transform.SetRotation(Mathf.PerlinNoise(Time.time + seed * 5, Time.time + seed * 6).Lerp(-maxRotation, maxRotation));
        }
        
        
        public static void Float3D(this Transform transform, Vector3 localPosition, float maxTranslation = 0.01f, float maxRotation = 2f, int seed = -1, float speed = 1f)
        {
            if (seed == -1) seed = transform.GetHashCode();
            seed %= 100;
            var time = Time.timeSinceLevelLoad * speed;
            var xProgress = Mathf.PerlinNoise(time + seed, time + seed * 2).Lerp(-maxTranslation, maxTranslation);
            var yProgress = Mathf.PerlinNoise(time + seed * 3, time + seed * 4).Lerp(-maxTranslation, maxTranslation);
            var zProgress = Mathf.PerlinNoise(time + seed * 5, time + seed * 6).Lerp(-maxTranslation, maxTranslation);
            
            var rotXProgress = Mathf.PerlinNoise(time + seed * 7, time + seed * 8).Lerp(-maxRotation, maxRotation);
            var rotYProgress = Mathf.PerlinNoise(time + seed * 9, time + seed * 10).Lerp(-maxRotation, maxRotation);
            var rotZProgress = Mathf.PerlinNoise(time + seed * 11, time + seed * 12).Lerp(-maxRotation, maxRotation);
            
            transform.localPosition = new Vector3(xProgress, yProgress, zProgress) + localPosition;
            transform.localEulerAngles = new Vector3(rotXProgress, rotYProgress, rotZProgress);
        }
        

        
        public static void PrintCode(this AnimationCurve curve)
        {
            var result = "new AnimationCurve(\n";
            foreach (var key in curve.keys)
            {
                result += $"new Keyframe({key.time}f,{key.value}f,{key.inTangent}f,{key.outTangent}f),\n";
            }
            result = result.Remove(result.Length - 2);
            result += "\n);\n";
            Debug.Log(result);
        }
        
        public static void PrintCode(this Gradient gradient)
        {
            var result = "new Gradient{\ncolorKeys = new GradientColorKey[]{";
            foreach (var key in gradient.colorKeys)
            {
                result += $"new(new Color({key.color.r.Round(0.01f)}f, {key.color.g.Round(0.01f)}f, {key.color.b.Round(0.01f)}f), {key.time.Round(0.01f)}f), ";
            }
            result = result.Remove(result.Length - 2);
            result += "\n},\nalphaKeys = new GradientAlphaKey[]{";
            foreach (var key in gradient.alphaKeys)
            {
                result += $"new ({key.alpha.Round(0.01f)}f, {key.time.Round(0.01f)}f), ";
            }
            result = result.Remove(result.Length - 2);
            result += "}\n};";
            Debug.Log(result);
        }
    
        
        public static void SetSelectOnUp(this Selectable selectable, Selectable selectOnUp)
        {
            selectable.navigation = new Navigation
            {
                mode = selectable.navigation.mode,
                selectOnUp = selectOnUp,
                selectOnRight = selectable.navigation.selectOnRight,
                selectOnDown = selectable.navigation.selectOnDown,
                selectOnLeft = selectable.navigation.selectOnLeft
            };
        }
        
        public static void SetSelectOnRight(this Selectable selectable, Selectable selectOnRight)
        {
            selectable.navigation = new Navigation
            {
                mode = selectable.navigation.mode,
                selectOnUp = selectable.navigation.selectOnUp,
                selectOnRight = selectOnRight,
                selectOnDown = selectable.navigation.selectOnDown,
                selectOnLeft = selectable.navigation.selectOnLeft
            };
        }
        
        public static void SetSelectOnDown(this Selectable selectable, Selectable selectOnDown)
        {
            selectable.navigation = new Navigation
            {
                mode = selectable.navigation.mode,
                selectOnUp = selectable.navigation.selectOnUp,
                selectOnRight = selectable.navigation.selectOnRight,
                selectOnDown = selectOnDown,
                selectOnLeft = selectable.navigation.selectOnLeft
            };
        }
        
        public static void SetSelectOnLeft(this Selectable selectable, Selectable selectOnLeft)
        {
            selectable.navigation = new Navigation
            {
                mode = selectable.navigation.mode,
                selectOnUp = selectable.navigation.selectOnUp,
                selectOnRight = selectable.navigation.selectOnRight,
                selectOnDown = selectable.navigation.selectOnDown,
                selectOnLeft = selectOnLeft
            };
        }
        
        public static Vector2Int ConvertToVector2Int(this Vector3 vector3)
        {
            var i = Mathf.RoundToInt(vector3.x);
            var z = Mathf.RoundToInt(vector3.z);
            return new Vector2Int(i, z);
        }
        
        public static Vector2Int ConvertToVector2Int(this Vector3Int vector3)
        {
            var i = vector3.x;
            var z = vector3.z;
            return new Vector2Int(i, z);
        }

        public static Vector3Int ToVector3Int(this Vector3 vector3)
        {
            var i = Mathf.RoundToInt(vector3.x);
            var j = Mathf.RoundToInt(vector3.y);
            var k = Mathf.RoundToInt(vector3.z);
            return new Vector3Int(i, j, k);
        }
        
        public static void SetAlphaOfChildren(this Transform transform, float a)
        {
            foreach (var textMeshPro in transform.GetComponentsInChildren<TextMeshPro>())
            {
                textMeshPro.SetAlpha(a);
            }
            foreach (var sr in transform.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.SetAlpha(a);
            }
        }
        
        public static void SetAlphaOfChildrenUI(this Transform transform, float a)
        {
            foreach (var textMeshPro in transform.GetComponentsInChildren<TextMeshProUGUI>())
            {
                textMeshPro.SetAlpha(a);
            }
            foreach (var sr in transform.GetComponentsInChildren<Image>())
            {
                sr.SetAlpha(a);
            }
            foreach (var sr in transform.GetComponentsInChildren<RawImage>())
            {
                sr.SetAlpha(a);
            }
        }
        
        public static Texture2D ToTexture2D(this Texture texture) {
            Texture from = texture;
            Texture2D destination = new Texture2D(from.width, from.height, TextureFormat.RGBA32, false);
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture renderTexture = new RenderTexture(from.width, from.height, 32);
            Graphics.Blit(from, renderTexture);
            RenderTexture.active = renderTexture;
            destination.ReadPixels(new UnityEngine.Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            destination.Apply();
            RenderTexture.active = currentRT;
            renderTexture.Release();
            return destination;
        }
        
        public static void SaveTextureAsPNG(this Texture texture, string fullPath = "/Users/user/Desktop/Texture.png") {
            byte[] bytes = texture.ToTexture2D().EncodeToPNG();
            System.IO.File.WriteAllBytes(fullPath, bytes);
            Debug.Log((bytes.Length / 1024).ToString() + "Kb was saved as: " + fullPath);
        }
        
        public static T TryGet<T>(List<T> list, int id, Action failAction)
        {
            try
            {
                return list[id];
            }
            catch
            {
                failAction.Invoke();
                return default;
            }
        }
        public static string Truncate(this string variable, int length)
        {
            if (string.IsNullOrEmpty(variable))
                return variable;

            if (variable.Length > length)
                return variable.Substring(0, length);

            return variable;
        }
        
        public static string GetRange(this string str, int start, int end)
        {
            return str.Substring(start, end - start);
        }

        public static Color ToColor12(this Color color)
        {
            string hexString = ColorUtility.ToHtmlStringRGB(color);
            string newHex = "#" + hexString[0] + hexString[2] + hexString[4];
            if (ColorUtility.TryParseHtmlString(newHex, out Color result))
            {
                return result;
            }
            else
            {
                print("ToColor12 - could not parse hex: " + newHex);
                return color;
            }
        }
        
        
        public static void SetUpAsRegularCanvas(this Canvas canvas)
        {
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 100;
            if (!canvas.GetComponent<GraphicRaycaster>())
                canvas.gameObject.AddComponent<GraphicRaycaster>();
            if (!canvas.GetComponent<CanvasScaler>())
                canvas.gameObject.AddComponent<CanvasScaler>();

            var canvasScaler = canvas.GetComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = new Vector2(1920, 1080);
            canvasScaler.matchWidthOrHeight = 1;
        }
        
        public static Image AddImage(this Canvas canvas, float width = 100, float height = 100, string name = "Image")
        {
            var image = new GameObject(name).AddComponent<Image>();
            image.transform.SetParent(canvas.transform, false);
            image.transform.localPosition = Vector3.zero;
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            return image;
        }

        public static TextMeshProUGUI AddText(this Canvas canvas, float width = 100f, float height = 100, string label = "Text")
        {
            var image = new GameObject(label).AddComponent<TextMeshProUGUI>();
            image.transform.SetParent(canvas.transform, false);
            image.transform.localPosition = Vector3.zero;
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            image.alignment = TextAlignmentOptions.Center;
            image.autoSizeTextContainer = true;
            image.raycastTarget = false;
            image.text = label;
            return image;
        }
        
        public static string ToNiceNumber(this long number)
        {
            if (number >= 10000000000000)
            {
                return (number / 1_000_000_000_000f).Floor(0.1f) + "t";
            }
            if (number >= 10000000000)
            {
                return (number / 1_000_000_000f).Floor(0.1f) + "b";
            }
            if (number >= 10000000)
            {
                return (number / 1_000_000f).Floor(0.1f) + "m";
            }
            if (number >= 10000)
            {
                return (number / 1_000f).Floor(0.1f) + "k";
            }
            return number.ToString();
        }
        
        public static string ToNiceNumber(this float number) => ToNiceNumber(number.RoundToInt());
        public static string ToNiceNumber(this int number) => ToNiceNumber((long)number);
        
        public static string GetHex24(this Color color)
        {
            return ColorUtility.ToHtmlStringRGB(color);
        }
        
        public static string GetHex12(this Color color)
        {
            var hexString = color.GetHex24();
            return "" + hexString[0] + hexString[2] + hexString[4];
        }
        
        public static Color HexToColor(this string hex)
        {
            if (hex.Length > 0 && hex[0] != '#')
                hex = "#" + hex;
            if (ColorUtility.TryParseHtmlString(hex, out Color result))
            {
                return result;
            }
            else
            {
                print("ToColor12 - could not parse hex: " + hex);
                return Color.white;
            }
        }
        
        public static int GetLayerMask(this string layerName) => LayerExtensions.GetLayerMask(layerName);
        public static int GetLayerMask(this string[] layerNames) => LayerExtensions.GetLayerMask(layerNames);
        public static AudioSource PlayClip(this AudioClip clip) => SFX.PlayClip(clip);

        public static void Update(this GameObject gameObject, Action action) => Co.UpdateObject(gameObject, action);
        public static void FixedUpdate(this GameObject gameObject, Action action) => Co.FixedUpdateObject(gameObject, action);
        
        public static Transform RecursiveFindChild(this Transform parent, string childName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == childName)
                {
                    return child;
                }
                else
                {
                    Transform found = RecursiveFindChild(child, childName);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
 
            return null;
        }
        
        #region Physics

        public static bool IsBetween(this float value, float min, float max) => value >= min && value <= max;
        public static bool IsInside(this Vector2 value, float left, float right, float bottom, float top) => value.x.IsBetween(left, right) && value.y.IsBetween(bottom, top);
        public static bool IsInside(this Vector3 value, float left, float right, float bottom, float top) => IsInside((Vector2)value, left, right, bottom, top);
        public static void AccelerateTo(this Rigidbody2D body, Vector2 targetVelocity, float maxAccel) {
            var neededAccel = (targetVelocity - body.velocity) / Time.deltaTime;
            if (neededAccel.sqrMagnitude > maxAccel * maxAccel) neededAccel = neededAccel.normalized * maxAccel;
            body.AddForce(neededAccel, ForceMode2D.Force);
        }
        public static void AccelerateXTo(this Rigidbody2D body, float targetVelocityX, float maxAccel) {
            var neededAccel = (targetVelocityX - body.velocity.x) / Time.deltaTime;
            if (Abs(neededAccel) > maxAccel) neededAccel = Sign(neededAccel) * maxAccel;
            body.AddForce(Vector2.right * neededAccel, ForceMode2D.Force);
        }

        #endregion
        
        #region Camera

        public static float Top(this Camera c)
        {
        var localBottomLeft = c.ViewportToWorldPoint(new Vector2(1, 1));
        return localBottomLeft.y;
        }
        public static float Bottom(this Camera c)
        {
            var localBottomLeft = c.ViewportToWorldPoint(new Vector2(1, 0));
            return localBottomLeft.y;
        }
        public static float Left(this Camera c)
        {
            var localBottomLeft = c.ViewportToWorldPoint(new Vector2(0, 1));
            return localBottomLeft.x;
        }
        public static float Right(this Camera c)
        {
            var localBottomLeft = c.ViewportToWorldPoint(new Vector2(1, 1));
            return localBottomLeft.x;
        }
        public static Vector3 BottomLeft(this Camera c) => (Vector2)c.ViewportToWorldPoint(new Vector2(0, 0));
        public static Vector3 TopRight(this Camera c) => (Vector2)c.ViewportToWorldPoint(new Vector2(1, 1));
        public static Vector3 TopLeft(this Camera c) => (Vector2)c.ViewportToWorldPoint(new Vector2(0, 1));
        public static Vector3 BottomRight(this Camera c) => (Vector2)c.ViewportToWorldPoint(new Vector2(1, 0));
        public static float Width(this Camera c) => c.Right() - c.Left();
        public static float Height(this Camera c) => c.Top() - c.Bottom();

        #endregion
        
        public static void MatrixEffect(this TextMeshProUGUI tm, int shuffleLength = 3, int shuffleCount = 1, Action then = null)
        {
            var text = tm.text;
            var letters = new List<string>
            {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z",
            };
            tm.text = "";
            var i = 0;
            var counter = 0f;
            tm.SetAlpha(1);
            Co.DoUntil(() => i >= text.Length, () =>
            {
                tm.text = text.Substring(0, i);

                shuffleCount.Times(() => tm.text += letters.Random());
                tm.text += "<alpha=#00>" + text.Substring(Mathf.Min(tm.text.Length, text.Length));

                
                counter += Time.unscaledDeltaTime * 60;
                if (counter > shuffleLength)
                {
                    i++;
                    counter = 0;
                }
            }).Then(() =>
            {
                tm.text = text;
                then?.Invoke();
            });

        }
        
        public static void MatrixEffectNumbers(this TextMeshProUGUI tm, int shuffleLength = 3, int shuffleCount = 1, Action then = null)
        {
            var text = tm.text;
            var letters = new List<string>
            {
                "0","1","2","3","4","5","6","7","8","9"
            };
            tm.text = "";
            var i = 0;
            var counter = 0;
            tm.SetAlpha(1);
            Co.DoUntil(() => i >= text.Length, () =>
            {
                tm.text = text.Substring(0, i);

                shuffleCount.Times(() => tm.text += letters.Random());
                tm.text += "<alpha=#00>" + text.Substring(Mathf.Min(tm.text.Length, text.Length));

                counter++;
                if (counter > shuffleLength)
                {
                    i++;
                    if (i < text.Length)
                    {
                        if (!letters.Contains(text[i].ToString()))
                        {
                            i++;
                        }
                    }
                    counter = 0;
                }
            }).Then(() =>
            {
                tm.text = text;
                then?.Invoke();
            });

        }

        public static void print(this object ob, string label = "")
        {
            if (label.Length > 0)
            {
                Debug.Log(label + ": " + ob.ToString());

            }
            else
            {
                Debug.Log(ob.ToString());
            }
        }

        #region Extract

        public static void Extract<T>(this IEnumerable<T> sequence, out T var1)
        {
            var1 = sequence.ElementAt(0);
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
            var6 = array[5];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
            var6 = array[5];
            var7 = array[6];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
            var6 = array[5];
            var7 = array[6];
            var8 = array[7];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8, out T var9)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
            var6 = array[5];
            var7 = array[6];
            var8 = array[7];
            var9 = array[8];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8, out T var9, out T var10)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
            var6 = array[5];
            var7 = array[6];
            var8 = array[7];
            var9 = array[8];
            var10 = array[9];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8, out T var9, out T var10, out T var11)
        {
            var array = sequence.ToArray();
            var1 = array[0];
            var2 = array[1];
            var3 = array[2];
            var4 = array[3];
            var5 = array[4];
            var6 = array[5];
            var7 = array[6];
            var8 = array[7];
            var9 = array[8];
            var10 = array[9];
            var11 = array[10];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, int ignoreFirst, out T var1, out T var2)
        {
            var array = sequence.ToArray();
            var1 = array[ignoreFirst];
            var2 = array[ignoreFirst + 1];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, int ignoreFirst, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6)
        {
            var array = sequence.ToArray();
            var1 = array[ignoreFirst];
            var2 = array[ignoreFirst + 1];
            var3 = array[ignoreFirst + 2];
            var4 = array[ignoreFirst + 3];
            var5 = array[ignoreFirst + 4];
            var6 = array[ignoreFirst + 5];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, int ignoreFirst, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7)
        {
            var array = sequence.ToArray();
            var1 = array[ignoreFirst];
            var2 = array[ignoreFirst + 1];
            var3 = array[ignoreFirst + 2];
            var4 = array[ignoreFirst + 3];
            var5 = array[ignoreFirst + 4];
            var6 = array[ignoreFirst + 5];
            var7 = array[ignoreFirst + 6];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, int ignoreFirst, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8)
        {
            var array = sequence.ToArray();
            var1 = array[ignoreFirst];
            var2 = array[ignoreFirst + 1];
            var3 = array[ignoreFirst + 2];
            var4 = array[ignoreFirst + 3];
            var5 = array[ignoreFirst + 4];
            var6 = array[ignoreFirst + 5];
            var7 = array[ignoreFirst + 6];
            var8 = array[ignoreFirst + 7];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, int ignoreFirst, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8, out T var9)
        {
            var array = sequence.ToArray();
            var1 = array[ignoreFirst];
            var2 = array[ignoreFirst + 1];
            var3 = array[ignoreFirst + 2];
            var4 = array[ignoreFirst + 3];
            var5 = array[ignoreFirst + 4];
            var6 = array[ignoreFirst + 5];
            var7 = array[ignoreFirst + 6];
            var8 = array[ignoreFirst + 7];
            var9 = array[ignoreFirst + 8];
        }
        public static void Extract<T>(this IEnumerable<T> sequence, int ignoreFirst, out T var1, out T var2, out T var3, out T var4, out T var5, out T var6, out T var7, out T var8, out T var9, out T var10, out T var11)
        {
            var array = sequence.ToArray();
            var1 = array[ignoreFirst];
            var2 = array[ignoreFirst + 1];
            var3 = array[ignoreFirst + 2];
            var4 = array[ignoreFirst + 3];
            var5 = array[ignoreFirst + 4];
            var6 = array[ignoreFirst + 5];
            var7 = array[ignoreFirst + 6];
            var8 = array[ignoreFirst + 7];
            var9 = array[ignoreFirst + 8];
            var10 = array[ignoreFirst + 9];
            var11 = array[ignoreFirst + 10];
        }

        #endregion

        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector) => list.OrderBy(keySelector).First();

        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector) => 
            list.OrderByDescending(keySelector).First();
        
        
        public static Color WithAlpha(this Color colour, float a) => new Color(colour.r, colour.g, colour.b, a);
        
        public static Color WithSaturation(this Color colour, float s)
        {
            Color.RGBToHSV(colour, out var h, out _, out var v);
            return Color.HSVToRGB(h, s, v);
        }
        
        public static float Sin01(this float i) => (Mathf.Sin(i) + 1) / 2f;

        public static void RenameAsset(this ScriptableObject scriptableObject, string newName)
        {
#if UNITY_EDITOR
            AssetDatabase.RenameAsset(AssetDatabase.GetAssetPath(scriptableObject), newName);
#endif
        }
        
        public static UnityEngine.Rect GetLocalSafeArea(this Canvas canvas)
        {
            var min = new Vector2(Screen.safeArea.min.x / Screen.width, Screen.safeArea.min.y / Screen.height);
            var max = new Vector2(Screen.safeArea.max.x / Screen.width, Screen.safeArea.max.y / Screen.height);

            var pos = canvas.ViewportToCanvasPosition(min);
            var pos2 = canvas.ViewportToCanvasPosition(max);
            return new UnityEngine.Rect(pos, pos2 - pos);
        }
        public static float GetLocalSafeOffsetTop(this Canvas canvas)
        {
            return -(canvas.GetComponent<RectTransform>().sizeDelta.y * 0.5f) + (canvas.GetLocalSafeArea().yMax);
        }
        public static float GetLocalSafeOffsetBottom(this Canvas canvas)
        {
            return (canvas.GetComponent<RectTransform>().sizeDelta.y * 0.5f) + (canvas.GetLocalSafeArea().yMin);
        }

        public static int GetSegment(this float value, params float[] segments)
        {
            for (var i = 0; i < segments.Length; i++)
            {
                if (value <= segments[i])
                    return i;
            }

            return segments.Length - 1;
        }

        public static void Billboard(this Transform transform, bool flip = false, bool adjustHorizontal = false)
        {
            if (flip)
                transform.rotation = CameraFinder.main.transform.rotation * Quaternion.AngleAxis(180, Vector3.up);
            else
                transform.rotation = CameraFinder.main.transform.rotation;
        }

        #region Components
        
        public static void SetPosX(this Rigidbody rigidbody, float x) => rigidbody.MovePosition(new Vector3(x, rigidbody.position.y, rigidbody.position.z));
        public static void SetPosY(this Rigidbody rigidbody, float y) => rigidbody.MovePosition(new Vector3(rigidbody.position.x, y, rigidbody.position.z));
        public static void SetPosZ(this Rigidbody rigidbody, float z) => rigidbody.MovePosition(new Vector3(rigidbody.position.x, rigidbody.position.y, z));
        
        public static void SetVelocityX(this Rigidbody rigidbody, float x) => rigidbody.velocity = new Vector3(x, rigidbody.velocity.y, rigidbody.velocity.z);
        public static void SetVelocityY(this Rigidbody rigidbody, float y) => rigidbody.velocity = new Vector3(rigidbody.velocity.x, y, rigidbody.velocity.z);
        public static void SetVelocityZ(this Rigidbody rigidbody, float z) => rigidbody.velocity = new Vector3(rigidbody.velocity.x, rigidbody.velocity.y, z);
        
        public static void SetPosX(this Transform trans, float x) => trans.position = new Vector3(x, trans.position.y, trans.position.z);
        public static void SetPosY(this Transform trans, float y) => trans.position = new Vector3(trans.position.x, y, trans.position.z);
        public static void SetPosZ(this Transform trans, float z) => trans.position = new Vector3(trans.position.x, trans.position.y, z);

        public static void SetAnchoredPosX(this Transform trans, float x) => trans.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, trans.GetComponent<RectTransform>().anchoredPosition.y);
        public static void SetAnchoredPosY(this Transform trans, float y) => trans.GetComponent<RectTransform>().anchoredPosition = new Vector2(trans.GetComponent<RectTransform>().anchoredPosition.x, y);


        public static void SetLocalPosX(this Transform trans, float x) => trans.localPosition = new Vector3(x, trans.localPosition.y, trans.localPosition.z);
        public static void SetLocalPosY(this Transform trans, float y) => trans.localPosition = new Vector3(trans.localPosition.x, y, trans.localPosition.z);
        public static void SetLocalPosZ(this Transform trans, float z) => trans.localPosition = new Vector3(trans.localPosition.x, trans.localPosition.y, z);

        public static void MoveX(this Transform trans, float x) => trans.position += Vector3.right * x;
        public static void MoveY(this Transform trans, float y) => trans.position += Vector3.up * y;
        public static void MoveZ(this Transform trans, float y) => trans.position += Vector3.forward * y;

        public static void MoveLocalX(this Transform trans, float x) => trans.localPosition += Vector3.right * x;
        public static void MoveLocalY(this Transform trans, float y) => trans.localPosition += Vector3.up * y;
        public static void MoveLocalZ(this Transform trans, float y) => trans.localPosition += Vector3.forward * y;

        public static void SetRotation(this Transform trans, float z) => trans.eulerAngles = new Vector3(0, 0, z);
        public static void SetLocalRotation(this Transform trans, float z) => trans.localEulerAngles = new Vector3(0, 0, z);
        public static void Rotate(this Transform trans, float z) => trans.eulerAngles += new Vector3(0, 0, z);
        
        public static void SetScaleX(this Transform trans, float x) => trans.localScale = new Vector3(x, trans.localScale.y, trans.localScale.z);
        public static void SetScaleY(this Transform trans, float y) => trans.localScale = new Vector3(trans.localScale.x, y, trans.localScale.z);
        public static void SetScaleZ(this Transform trans, float t) => trans.localScale = new Vector3(trans.localScale.x, trans.localScale.y, t);
        public static void SetScaleXY(this Transform trans, float t) => trans.localScale = new Vector3(t, t, trans.localScale.z);
        public static void SetScaleXYZ(this Transform trans, float t) => trans.localScale = new Vector3(t, t, t);
        
        public static void SetPosX(this Rigidbody2D rb, float x) => rb.MovePosition(new Vector2(x, rb.position.y));
        public static void SetPosY(this Rigidbody2D rb, float y) => rb.MovePosition(new Vector2(rb.position.x, y));
        public static void MoveX(this Rigidbody2D rb, float x) => rb.MovePosition(rb.position + new Vector2(x, 0));
        public static void MoveY(this Rigidbody2D rb, float y) => rb.MovePosition(rb.position + new Vector2(0, y));
        
        public static void SetVelocityX(this Rigidbody2D rb, float x) => rb.velocity = new Vector3(x, rb.velocity.y);
        public static void SetVelocityY(this Rigidbody2D rb, float y) => rb.velocity = new Vector3(rb.velocity.x, y);
        
        public static bool GetComponent<T>(this Transform transform, out T component)
        {
            component = transform.GetComponent<T>();
            return (component != null);
        }
        
        public static bool GetComponentInParent<T>(this Transform transform, out T component)
        {
            component = transform.GetComponentInParent<T>();
            return (component != null);
        }
        
        public static bool GetComponentInChildren<T>(this Transform transform, out T component)
        {
            component = transform.GetComponentInChildren<T>();
            return (component != null);
        }
        
        public static bool GetComponent<T>(this GameObject gameObject, out T component)
        {
            component = gameObject.GetComponent<T>();
            return (component != null);
        }
        
        public static bool GetComponentInParent<T>(this GameObject gameObject, out T component)
        {
            component = gameObject.GetComponentInParent<T>();
            return (component != null);
        }
        
        public static bool GetComponentInChildren<T>(this GameObject gameObject, out T component)
        {
            component = gameObject.GetComponentInChildren<T>();
            return (component != null);
        }
        
        public static Vector2 Average(this ContactPoint2D[] contacts)
        {
            var output = new Vector2();
            output = contacts.Aggregate(output, (current, contact) => current + contact.point);
            return output / contacts.Length;
        }
        
        public static Vector2 AverageNormal(this ContactPoint2D[] contacts)
        {
            var output = new Vector2();
            foreach (var contact in contacts)
            {
                output += contact.normal;
            }
            return output / contacts.Length;
        }
        #endregion
        
        
        
        
        public static string ToCamelCase(this string str)
        {
            Regex splitTokenization = new Regex(@"[A-Z]{2,}(?=[A-Z][a-z]+[0-9]*|\b)|[A-Z]?[a-z]+[0-9]*|[A-Z]|[0-9]+", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase);
            var titleCase = new CultureInfo("en-US", false).TextInfo.ToTitleCase(string.Join(" ", splitTokenization.Matches(str)).ToLower()).Replace(" ", "");
            return new string(titleCase.Select((x, i) => i == 0 ? char.ToLower(x) : x).ToArray());
        }
        
        public static bool IsNear(this Vector2 point1, Vector2 point2, float tolerance = 0.1f) => Abs(point1.x - point2.x) < tolerance && Abs(point1.y - point2.y) < tolerance;

        public static Vector2 Rotate( this Vector2 v, float degrees ) {
            var sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            var cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
             
            var tx = v.x;
            var ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (sin * tx) + (cos * ty);
            return v;
        }
        
        
        
        public static float Lerp(this float i, float a, float b) => Mathf.Lerp(a, b, i);
        
        public static Quaternion Lerp(this float i, Quaternion a, Quaternion b) => Quaternion.Lerp(a, b, i);



        public static float InverseLerp(this float value, float a, float b) => Mathf.InverseLerp(a, b, value);
        public static float InverseLerp(this int value, float a, float b) => Mathf.InverseLerp(a, b, value);
        public static float Remap(this float value, float minIn, float maxIn, float minOut, float maxOut) => (value.InverseLerp(minIn, maxIn)).Lerp(minOut, maxOut);
        public static float Remap(this int value, float minIn, float maxIn, float minOut, float maxOut) => (value.InverseLerp(minIn, maxIn)).Lerp(minOut, maxOut);
        public static float Remap(this double value, float minIn, float maxIn, float minOut, float maxOut) => ((float)value).Remap(minIn, maxIn, minOut, maxOut);
        public static float InverseLerpUnclamped(this float value, float a, float b) => (value - a) / (b - a);
        public static float InverseLerpUnclamped(this int value, float a, float b) => (value - a) / (b - a);
        

        public static Vector2 Lerp(this float i, Vector2 a, Vector2 b) => Vector2.Lerp(a, b, i);
        public static Vector3 Lerp(this float i, Vector3 a, Vector3 b) => Vector3.Lerp(a, b, i);

        public static Vector3 DirectionToCamera(this Vector3 v) => CameraFinder.DirectionToCamera(v);
        public static float GetVolumeAtPosition(this Vector3 worldPosition, float cameraFocusDistance = 20) => SFX.GetVolumeAtPosition(worldPosition, cameraFocusDistance);

        public static Vector3 MoveTowardsCamera(this Vector3 v, float distance)
        {
            return v + (CameraFinder.main.transform.position - v).normalized * distance;
        }
        public static Vector3 MoveTowardsCamera(this Vector3 v, Vector3 targetPosition, float distance)
        {
            return v + (targetPosition - v).normalized * distance;
        }
        
        
        
        
        public static Vector3 LerpAngle(this float i, Vector3 a, Vector3 b) {
            var ac = Quaternion.Euler(a);
            var bc = Quaternion.Euler(b);
            return Quaternion.Lerp(ac, bc, i).eulerAngles;
        }
        public static Color Lerp(this float i, Color a, Color b) => Color.Lerp(a, b, i);
        public static Color Lerp(this Color a, float i, Color b) => Color.Lerp(a, b, i);
        public static Keyframe Lerp(this float i, Keyframe a, Keyframe b) {
            return new Keyframe(
                i.Lerp(a.time, b.time),
                i.Lerp(a.value, b.value),
                i.Lerp(a.inTangent, b.inTangent),
                i.Lerp(a.outTangent, b.outTangent),
                i.Lerp(a.inWeight, b.inWeight),
                i.Lerp(a.outWeight, b.outWeight)
            );
        }
        
        public static float LerpUnclamped(this float i, float a, float b) => Mathf.LerpUnclamped(a, b, i);
        public static Vector3 LerpUnclamped(this float i, Vector3 a, Vector3 b) => Vector3.LerpUnclamped(a, b, i);
        public static float Clamp(this float f, float min, float max) => Mathf.Clamp(f, min, max);
        public static float SmoothDamp(this float f, int id, float target, float time) => Mathf.SmoothDamp(f, target, ref smoothDampFloats[id], time);
        public static Vector3 SmoothDamp(this Vector3 f, int id, Vector3 target, float time) => Vector3.SmoothDamp(f, target, ref smoothDampVector3s[id], time);
        public static Vector2 SmoothDamp(this Vector2 f, int id, Vector2 target, float time) => Vector2.SmoothDamp(f, target, ref smoothDampVector2s[id], time);
        public static int Clamp(this int f, int min, int max) => Mathf.Clamp(f, min, max);
        public static Vector3 Clamp(this Vector3 v, Vector3 min, Vector3 max) => new Vector3(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y), Mathf.Clamp(v.z, min.z, max.z));
        public static int Max(this int f, int max) => Mathf.Max(f, max);
        public static int Min(this int f, int min) => Mathf.Min(f, min);
        public static float Abs(this float value) => Mathf.Abs(value);
        public static int Abs(this int value) => Mathf.Abs(value);
        public static float Min(this float f, float other) => Mathf.Min(f, other);
        public static float Max(this float f, float other) => Mathf.Max(f, other);
        public static float Round(this float value, float toTheNearest = 1) => Mathf.Round(value / toTheNearest) * toTheNearest;
        public static float RoundToClosest(this float value, params float[] options) => options.OrderBy(x => Mathf.Abs(x - value)).First();
        public static float CeilToClosest(this float value, params float[] options) => value.RoundToClosest(options.Any(x => x > value) ? options.Where(x => x > value).ToArray() : options);
        public static int RoundToInt(this float value, int toTheNearest = 1) => Mathf.RoundToInt(value / toTheNearest) * toTheNearest;
        public static float Floor(this float value, float toTheNearest = 1) => Mathf.Floor(value / toTheNearest) * toTheNearest;
        public static float Ceil(this float value, float toTheNearest = 1) => Mathf.Ceil(value / toTheNearest) * toTheNearest;
        public static int CeilToInt(this float value, int toTheNearest = 1) => Mathf.CeilToInt(value / toTheNearest) * toTheNearest;
        public static int FloorToInt(this float value, int toTheNearest = 1) => Mathf.FloorToInt(value / toTheNearest) * toTheNearest;


        public static List<Transform> GetChildren(this Transform trans)
        {
            var list = new List<Transform>();
            for (int i = 0; i < trans.childCount; i++)
            {
                list.Add(trans.GetChild(i));
            }
            return list;
        }
        public static void SetAlpha(this SpriteRenderer sr, float t)
        {
            var c = sr.color;
            c = new Color(c.r, c.g, c.b, t);
            sr.color = c;
        }
        
        public static float Hue(this Color colour)
        {
            Color.RGBToHSV(colour, out var h, out _, out _);
            return h;
        }
        
        public static float Saturation(this Color colour)
        {
            Color.RGBToHSV(colour, out _, out var s, out _);
            return s;
        }
        
        public static float Value(this Color colour)
        {
            Color.RGBToHSV(colour, out _, out _, out var v);
            return v;
        }
        
        public static void SetAlpha(this Image sr, float t) => sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, t);
        public static void SetAlpha(this RawImage sr, float t) => sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, t);
        
        public static void SetAlpha(this TextMeshPro text, float t) => text.color = new Color(text.color.r, text.color.g, text.color.b, t);

        public static void SetAlpha(this TextMeshProUGUI text, float t) => text.color = new Color(text.color.r, text.color.g, text.color.b, t);
        
        
        public static void Times(this int count, Action action)
        {
            for (var i = 0; i < count; i++)
            {
                action.Invoke();
            }
        }
        public static void While(this int maxCount, Func<bool> condition, Action action)
        {
            for (var i = 0; i < maxCount; i++)
            {
                if(condition.Invoke())
                    action.Invoke();
                else
                    return;
            }
            print("While loop ended early to prevent crashing - consider changing your code!");
        }


        public static void Seconds(this int seconds, Action action) => Co.Wait(seconds).Then(action);
        public static void Seconds(this float seconds, Action action) => Co.Wait(seconds).Then(action);
        
        public static void SecondsUnscaled(this int seconds, Action action) => Co.Wait(seconds).Then(action).Unscaled();
        public static void SecondsUnscaled(this float seconds, Action action) => Co.Wait(seconds).Then(action).Unscaled();
        public static Co.Routine Wait(this float seconds) => Co.Wait(seconds);
        public static Co.Routine Animate(this float duration, Action<float> action, Co.Ease ease = Co.Ease.Linear) => Co.Animate(duration, action, ease);

        public static SpriteRenderer GetSpriteRenderer(this GameObject rt) => rt.GetComponent<SpriteRenderer>();

        public static Vector2 FlipX(this Vector2 vec) => new Vector2(-vec.x, vec.y);
        public static Vector2 FlipY(this Vector2 vec) => new Vector2(vec.x, -vec.y);
        public static Vector3 FlipX(this Vector3 vec) => new Vector3(-vec.x, vec.y, vec.z);
        public static Vector3 FlipY(this Vector3 vec) => new Vector3(vec.x, -vec.y, vec.z);
        public static Vector3 FlipZ(this Vector3 vec) => new Vector3(vec.x, vec.y, -vec.z);

        public static float ToFloat(this int integer) => integer;

        public static T RemoveAndGet<T>(this List<T> list, T item)
        {
            var obj = default(T);
            foreach (var t in list)
            {
                if (t.Equals(item))
                    obj = item;
            }

            list.Remove(item);
            return obj;
        }

        
        public static T RemoveAtAndGet<T>(this List<T> list, int index)
        {
            if (index < 0 || index > list.Count - 1)
            {
                Debug.LogError("Invalid index");
                return default;
            }
            var obj = default(T);
            obj = list[index];
            list.RemoveAt(index);

            return obj;
        }
        
        public static T Random<T>(this IEnumerable<T> list)
        {
            return list.ElementAt(UnityEngine.Random.Range(0, list.Count()));
        }
        
        public static IEnumerable<T> RandomMultiple<T>(this IEnumerable<T> list, int amount)
        {
            return list.OrderBy(x => UnityEngine.Random.value).Take(amount);
        }

        public static T Random<T>(this IEnumerable<T> list, int seed)
        {
            return list.ElementAt(new System.Random(seed).Next(0, list.Count()));
        }

        
        public static T Dequeue<T>(this List<T> list)
        {
            return list.RemoveAtAndGet(0);
        }
        
        public static void Enqueue<T>(this List<T> list, T item)
        {
            list.Add(item);
        }
        
        public static T Pop<T>(this List<T> list)
        {
            return list.RemoveAtAndGet(list.Count - 1);
        }
        
        public static T Peek<T>(this List<T> list)
        {
            return list[list.Count - 1];
        }
        
        public static T AddAndGet<T>(this List<T> list, T item)
        {
            list.Add(item);
            return list[list.Count - 1];
        }


        public static void Log(this Color32 c) => Debug.Log($"<color=#{c.ColorToHex()}>{c}</color>");
        public static void Log(this Color c) => Debug.Log($"<color=#{c.ColorToHex()}>{c}</color>");
        public static List<T> Shuffle<T>(this List<T> list)
        {
            var newList = new List<T>(list);
            var n = newList.Count;
            while (n > 1) {
                n--;
                int k = UnityEngine.Random.Range(0,n + 1);
                var value = newList[k];
                newList[k] = newList[n];
                newList[n] = value;
            }
            return newList;
        }

        public static int ToInt(this string s)
        {
            if (int.TryParse(s, out var result))
            {
                return result;
            }
            print("Error converting string to int. Input string: \"" + s + "\"");
            try
            {
                int.Parse(s);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                throw;
            }
            return 0;
        }

        public static float ToFloat(this string s)
        {
            if (float.TryParse(s, out var result))
            {
                return result;
            }
            print("Error converting string to float. Input string: \"" + s + "\"");
            return 0;
        }

        public static Color HexToColor(this Color c, string hex)
        {
            var r = byte.Parse(hex.Substring(0, 2).ToString(), System.Globalization.NumberStyles.HexNumber);
            var g = byte.Parse(hex.Substring(2, 2).ToString(), System.Globalization.NumberStyles.HexNumber);
            var b = byte.Parse(hex.Substring(4, 2).ToString(), System.Globalization.NumberStyles.HexNumber);
            
            return new Color32(r, g, b, 255);
        }
        
        public static string ColorToHex(this Color c)
        {
            var color32 = (Color32)c;
            return color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2");
        }

        public static string ColorToHex(this Color32 c)
        {
            var color32 = c;
            return color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2");
        }

        public static void DestroyAll(this IEnumerable<GameObject> gameObjects)
        {
            foreach (var gameObject in gameObjects)
            {
                Object.Destroy(gameObject);
            }
        }

        public static float Sign(this float value)
        {
            if (value == 0) return 0;
            if (value < 0) return -1;
            return 1;
        }

        
        public static float Radians(this float value) => value * Mathf.Deg2Rad;

        public static int SignInt(this float value)
        {
            if (value == 0) return 0;
            if (value < 0) return -1;
            return 1;
        }
        
        public static GameObject GetChild(this GameObject g, int id) => g.transform.GetChild(id).gameObject;

        public static Vector2 CanvasToWorldPosition(this Canvas canvas, Vector2 canvasPosition)
        {
            var sizeDelta = canvas.GetComponent<RectTransform>().sizeDelta;
            var viewportPos = new Vector2((canvasPosition.x  + sizeDelta.x / 2) / sizeDelta.x, (canvasPosition.y + sizeDelta.y / 2) / sizeDelta.y);
            return CameraFinder.main.ViewportToWorldPoint(viewportPos);
        }
        public static Vector2 WorldToCanvasPosition(this Canvas canvas, Vector3 worldPosition)
        {
            var v = (Vector2)CameraFinder.main.WorldToViewportPoint(worldPosition) - Vector2.one * 0.5f;
            var c = canvas.GetComponent<RectTransform>().sizeDelta; 
            return new Vector2(v.x * c.x, v.y * c.y);
        }
        public static Vector2 CanvasToViewportPosition(this Canvas canvas, Vector2 canvasPosition)
        {
            var sizeDelta = canvas.GetComponent<RectTransform>().sizeDelta;
            var viewportPos = new Vector2((canvasPosition.x  + sizeDelta.x / 2) / sizeDelta.x, (canvasPosition.y + sizeDelta.y / 2) / sizeDelta.y);
            return viewportPos;
        }
        public static Vector2 ViewportToCanvasPosition(this Canvas canvas, Vector2 viewportPosition)
        {
            var sizeDelta = canvas.GetComponent<RectTransform>().sizeDelta;
            return new Vector2(viewportPosition.x * sizeDelta.x, viewportPosition.y * sizeDelta.y);
        }


        public static void Deactivate(this GameObject g) => g.SetActive(false);
        public static void Activate(this GameObject g) => g.SetActive(true);
        
        public static Sprite ToSprite(this Texture2D texture2D)
        {
            return  Sprite.Create(texture2D, new UnityEngine.Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
        }
        
        public static Vector3 GetWorldMousePosition(this Camera c) => (Vector2)c.ScreenToWorldPoint(Input.mousePosition);
        public static Vector3 GetMidPoint(this Vector3 vector3, Vector3 other)
        { return new Vector3((vector3.x + other.x) / 2, (vector3.y + other.y) / 2, (vector3.z + other.z) / 2); }
        public static Vector3 GetWorldMousePositionPerspective(this Camera c, float distance)
        {
            var pos = Input.mousePosition;
            pos.z = distance;
            return (Vector2)c.ScreenToWorldPoint(pos);
        
        }
        public static bool IsOffScreen(this Camera c, Renderer r) {
            var pos = (Vector2)c.BottomLeft();
            var pos2 = (Vector2)c.TopRight();
            return r.bounds.min.x > pos2.x || r.bounds.max.x < pos.x || r.bounds.min.y > pos2.y || r.bounds.max.y < pos.y;
        }
        public static string Capitalise(this string s) => s[0].ToString().ToUpper() + s.Substring(1).ToLower();
        
        public static string ToPrettyString(this Color c)
        {
            var hues = new[]
            {
                "red",
                "orange",
                "lime",
                "green",
                "cyan",
                "sky",
                "blue",
                "navy",
                "purple",
                "magenta",
            };
            Color.RGBToHSV(c, out var h, out var s, out var v);
            var colour = hues[(int) (h * 10).Floor()];
            if (v < 0.1f)
                return "black";
            if (s < 0.2f)
            {
                
                if (v < 0.25f)
                    return "black";
                if (v < 0.75f)
                    return "grey";
                return "white";
            }

            if (colour == "orange" && s < 0.5f)
                return "brown";
            return colour;
        }

        public static float ToAngle(this Vector2 vector, bool stopNegatives = false)
        {
            var angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
            if (stopNegatives && angle < 0)
                angle += 360;
            return angle;
        }
        
        public static float ToAngle(this Vector3 vector, bool stopNegatives = false)
        {
            var angle = Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg;
            if (stopNegatives && angle < 0)
                angle += 360;
            return angle;
        }
    
        public static Vector2 AngleToVector(this float angle)
        {
            var rad = angle * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        }

        public static Texture2D ToTexture2D(this RenderTexture rTex)
        {
            var tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGBA32, false);
            RenderTexture.active = rTex;
            tex.ReadPixels(new UnityEngine.Rect(0, 0, rTex.width, rTex.height), 0, 0);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply();
            return tex;
        }
        
        public static AnimationCurve EaseIn(this AnimationCurve a)
        {
            return new AnimationCurve(
                new Keyframe(0, 0, 0, 0),
                new Keyframe(1, 1, 2, 0)
            );
        }
        
        public static AnimationCurve EaseOutElastic(this AnimationCurve a)
        {
            return new AnimationCurve(
                new Keyframe(0, 0, 0, 3.5f),
                new Keyframe(0.63f, 1.1f, 0, 0),
                new Keyframe(0.88f, 0.95f, 0, 0),
                new Keyframe(1, 1, 0, 0)
            );
        }
        
        public static AnimationCurve EaseOut(this AnimationCurve a)
        {
            return new AnimationCurve(
                new Keyframe(0, 0, 0, 2),
                new Keyframe(1, 1, 0, 0)
            );
        }
        
        public static AnimationCurve Squash(this AnimationCurve a)
        {
            return new AnimationCurve
            {
                keys = new[]
                {
                    new Keyframe(0, 0, 0, 4),
                    new Keyframe(0.25f, 1, 0, 0),
                    new Keyframe(1, 0, 0, 0)
                }
            };
        }

        public static void ScaleToSize(this SpriteRenderer s, float width, float height, bool keepAspectRatio = false)
        {
            s.transform.SetScaleXYZ(1);
            var spriteSize = s.bounds.size;
            var scaleX = width / spriteSize.x;
            var scaleY = height / spriteSize.y;
            if (keepAspectRatio)
            {
                scaleX = Mathf.Min(scaleX, scaleY);
                scaleY = Mathf.Min(scaleX, scaleY);
            }
            s.transform.SetScaleX(scaleX);
            s.transform.SetScaleY(scaleY);
        }

        public static Vector2 RandomPoint(this Rect rect)
        {
            return rect.center + new Vector2(UnityEngine.Random.Range(-rect.width / 2, rect.width / 2), UnityEngine.Random.Range(-rect.height / 2, rect.height / 2));
        }
    }
}
