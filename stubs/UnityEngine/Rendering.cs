// Stand-in for the Unity engine: only the members that ZENRIVAN.Common calls. Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; }
    }

    public class Material : Object
    {
        // Every shader of the stand-in renders in the engine's Geometry queue.
        private const int ShaderRenderQueue = 2000;

        private Shader _shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>
        /// Setting it resets renderQueue to the shader's own, as the engine does.
        /// </summary>
        public Shader shader
        {
            get { return _shader; }
            set
            {
                _shader = value;
                renderQueue = ShaderRenderQueue;
            }
        }

        public int renderQueue { get; set; }
    }

    /// <summary>
    /// A Shader made with new stands for one that came with an asset bundle: the same name as the
    /// engine's loaded one, but another object.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        public Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The engine's loaded shader of that name.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (Loaded)
            {
                Shader shader;
                if (!Loaded.TryGetValue(name, out shader))
                {
                    Loaded.Add(name, shader = new Shader(name));
                }
                return shader;
            }
        }
    }
}
