/*
 * Reassigns the shaders of a material, or of every renderer material under a GameObject, by
 * looking each shader up again by name. Lookups are cached in a static dictionary until ClearCache
 * is called. Objects that are neither GameObjects nor Materials are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZENRIVAN.Common.Utils
{
    public class ShaderUtils
    {
        static readonly Dictionary<string, Shader> ShadersCache = new Dictionary<string, Shader>();

        public static void ReloadShaders(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            Material material = obj as Material;

            if (null != gameObject)
            {
                ReloadShadersFromGameObject(gameObject);
            } else if (null != material)
            {
                ReloadShadersFromMaterial(material);
            }
        }

        private static void ReloadShadersFromGameObject(GameObject gameObject)
        {
            // Without arguments, GetComponentsInChildren includes the object itself but skips
            // inactive children. sharedMaterials edits the shared assets, not per-renderer copies.
            foreach (Renderer r in gameObject.GetComponentsInChildren<Renderer>())
            {
                foreach (Material material in r.sharedMaterials)
                {
                    ReloadShadersFromMaterial(material);
                }
            }
        }
        
        private static void ReloadShadersFromMaterial(Material material)
        {
            if (null != material && null != material.shader && !string.IsNullOrEmpty(material.shader.name))
            {
                // Assigning a shader can reset the render queue, so the old value is restored
                // afterwards.
                var savedRenderQueue = material.renderQueue;
                material.shader = GetShaderByName(material.shader.name);
                material.renderQueue = savedRenderQueue;
            }
        }
        
        private static Shader GetShaderByName(string name)
        {
            Shader shader;
            if (ShadersCache.TryGetValue(name, out shader))
            {
                return shader;
            }

            shader = Shader.Find(name);
            // Only found shaders are cached, so a name that failed is searched again on the next
            // call.
            if (null != shader)
            {
                ShadersCache.Add(name, shader);
            }

            return shader;
        }

        public static void ClearCache()
        {
            ShadersCache.Clear();
        }
    }
}
