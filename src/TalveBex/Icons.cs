using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jotunn.Utils;
using UnityEngine;

namespace TalveBex
{
    /// <summary>
    /// Иконки из встроенных в мод ресурсов, с кешем.
    /// </summary>
    internal static class Icons
    {
        /// <summary>
        /// Failed loads are cached as null too, so a missing icon logs one warning and is not read
        /// again on later calls.
        /// </summary>
        private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

        /// <summary>
        /// Иконка из ресурса Assets/&lt;name&gt;.png, name — путь в подпапках через «/».
        /// В имени ресурса папки разделены точками, поэтому / меняем на точку.
        /// </summary>
        public static Sprite Get(string name)
        {
            if (cache.TryGetValue(name, out Sprite sprite))
            {
                return sprite;
            }

            sprite = Load(name);
            if (sprite == null)
            {
                Jotunn.Logger.LogWarning("Иконка " + name + " не загрузилась");
            }
            cache[name] = sprite;
            return sprite;
        }

        private static Sprite Load(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // For example, "tabs/axe" becomes "<assembly name>.Assets.tabs.axe.png", which must
            // match the embedded resource name exactly.
            string resource = assembly.GetName().Name + ".Assets." + name.Replace("/", ".") + ".png";
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    Jotunn.Logger.LogWarning("Не нашёл ресурс " + resource);
                    return null;
                }
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                Texture2D texture = AssetUtils.LoadImage(bytes);
                if (texture == null)
                {
                    return null;
                }
                // The sprite covers the whole texture, with its pivot at the centre.
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        /// <summary>
        /// Все встроенные в мод файлы — помогает сверить имя ресурса.
        /// </summary>
        public static void LogResourceNames()
        {
            string[] names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            Jotunn.Logger.LogInfo("Встроенные ресурсы: " + string.Join(", ", names));
        }
    }
}
