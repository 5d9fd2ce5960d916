// Stand-in for the Unity engine (UnityEngine): lights, renderers, canvases, assets and the
// Inspector attributes the game uses. Nothing is drawn or heard; the values are kept.
using System;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Canvas : Behaviour
    {
    }

    /// <summary>
    /// Art is a blank placeholder: a sprite has its name only.
    /// </summary>
    public class Sprite : Object
    {
    }

    /// <summary>
    /// A clip has its name only.
    /// </summary>
    public class AudioClip : Object
    {
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}
