// Stand-in for the engine's material colour properties and its skinned mesh, trail and particle
// renderers: plain holders of the values the code sets (nothing is drawn).
namespace UnityEngine
{
    public partial class Material
    {
        /// <summary>Sets a colour property; "_Color" is the main colour, as in the engine's shaders (no other is held).</summary>
        public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    /// <summary>A particle system comes with its renderer, as in the engine.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem { }
    public partial class ParticleSystemRenderer : Renderer { }
}
