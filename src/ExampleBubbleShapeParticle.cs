using UnityEngine;
using ScriptLib;

/// <summary>
/// The shape example's particle: a bubble that also moves from its free-floating position pos1
/// toward its place in the shape, pos2.
/// </summary>
public struct ExampleBubbleShapeParticle : IMeshParticle {
	public Vector3 _position;
	public float _scale;
	public Vector3 pulse;
	public Vector3 speed;
	public float opacity;
	public float opacity_fade;
	public byte alpha;
	public byte variation;
	public float scaleTarget;
	public Vector3 pos1;
	public Vector3 pos2;
	public Vector3 position { get { return this._position; } set { this._position = value; } }
	public float scale { get { return this._scale; } set { this._scale = value; } }
}
