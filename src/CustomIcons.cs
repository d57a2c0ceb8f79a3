using System.IO;
using System.Reflection;
using UnityEngine;

namespace CalreTo
{
    // Turns embedded PNGs into sprites for the item and piece icons.
    public static class CustomIcons
    {
        // Null when the resource is missing or cannot be decoded; Plugin.IconArray handles that.
        public static Sprite Load(string resourceName)
        {
            byte[] bytes = ReadResource(resourceName);
            if (bytes == null)
            {
                Plugin.Log.LogWarning("[Icons] embedded resource not found: " + resourceName);
                return null;
            }
            // LoadImage resizes the texture to the PNG's own size.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!texture.LoadImage(bytes))
            {
                Plugin.Log.LogWarning("[Icons] could not decode " + resourceName);
                return null;
            }
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        // The embedded resource's bytes, or null when it is missing.
        internal static byte[] ReadResource(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                // Stream.Read can return fewer bytes than asked, so it is read in a loop.
                byte[] bytes = new byte[stream.Length];
                int total = 0;
                while (total < bytes.Length)
                {
                    int read = stream.Read(bytes, total, bytes.Length - total);
                    if (read <= 0)
                    {
                        break;
                    }
                    total += read;
                }
                return bytes;
            }
        }
    }
}
