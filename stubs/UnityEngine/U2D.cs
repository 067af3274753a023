// Stand-in for Unity's UnityEngine.U2D: SpriteAtlas holding sprites by name (filled by a host or test).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> sprites = new List<Sprite>();
        public int spriteCount => sprites.Count;
        public Sprite GetSprite(string name) => sprites.FirstOrDefault(s => s != null && s.name == name);
        public int GetSprites(Sprite[] result) { int n = System.Math.Min(result.Length, sprites.Count); for (int i = 0; i < n; i++) result[i] = sprites[i]; return n; }
        /// <summary>Stand-in only: puts a sprite in the atlas.</summary>
        public void Add(Sprite sprite) => sprites.Add(sprite);
    }
}
