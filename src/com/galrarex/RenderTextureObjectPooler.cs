/*
 * Pools RenderTextures of one fixed size, depth and format made by a captured generator.
 */
using UnityEngine;
using System;
using System.Linq;

namespace com.galrarex
{
    public class RenderTextureObjectPooler : ObjectPooler<RenderTexture>
    {
        private Func<RenderTexture> generator;

        public RenderTextureObjectPooler(
            int width,
            int height,
            int depthBytes = 0,
            RenderTextureFormat fmt = RenderTextureFormat.ARGB32
        )
        {
            // The lambda captures the constructor arguments, so every pooled texture has the same
            // size and format.
            this.generator = () => new RenderTexture(width, height, depthBytes, fmt);
        }

        public void Prewarm(int capacity)
        {
            // Counts only available textures, so textures in use don't count toward capacity. Each
            // one is created up front, unlike those that CreateObject makes on demand.
            while (_available.Count < capacity)
            {   
                RenderTexture rt = this.generator();
                rt.Create();
                _available.Add(rt);
            }
        }

        protected override void CreateObject()
        {
            Debug.LogFormat("Generated RenderTexture, total capacity={0}, in use={1}", _available.Count + _inUse.Count, _inUse.Count);
            _available.Add(this.generator());
        }

        protected override void CleanUp(RenderTexture obj)
        {   
            // Discards color and depth contents before the texture goes back to available.
            obj.DiscardContents(true, true);
        }

        public void ReleaseTextures()
        {
            // Releases the GPU resources of every pooled texture but keeps the textures in both
            // lists.
            foreach (var texture in _available.Concat(_inUse))
            {
                texture.Release();
            }
        }


 
    }
}
