using UnityEngine;

namespace Meltatix
{
    /// <summary>
    /// Keeps the TextMesh renderer's main texture bound to its font atlas,
    /// in play and edit mode and whenever that font's texture is rebuilt.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(TextMesh))]
    public sealed class PondSignFontBinding : MonoBehaviour
    {
        MaterialPropertyBlock block;

        void OnEnable()
        {
            Font.textureRebuilt += Rebuilt;
            Bind();
        }

        /// <summary>
        /// Font.textureRebuilt is static, so without this a disabled binding would keep reacting to
        /// rebuilds.
        /// </summary>
        void OnDisable() { Font.textureRebuilt -= Rebuilt; }

        void Rebuilt(Font font)
        {
            if (font == GetComponent<TextMesh>().font)
                Bind();
        }

        void Bind()
        {
            var textMesh = GetComponent<TextMesh>();
            if (!textMesh.font) return;
            var renderer = GetComponent<Renderer>();
            block ??= new MaterialPropertyBlock();
            // Read the current block first, because SetPropertyBlock replaces the whole block and
            // would drop other overrides.
            renderer.GetPropertyBlock(block);
            block.SetTexture("_MainTex", textMesh.font.material.mainTexture);
            renderer.SetPropertyBlock(block);
        }
    }
}
