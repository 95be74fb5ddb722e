/*
 * Drives a circular zoom-lens shader from inspector values. InitMaterial finds a material on a
 * RawImage or else a MeshRenderer, optionally clones it, and puts it back on those components.
 * UpdateMaterial packs center, radius, scale, edge gradient and two alpha values into three shader
 * vectors. Start runs the two in that order, and Update repeats UpdateMaterial every frame, so
 * field changes take effect live.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleZoomMaterialController : MonoBehaviour {

    public Material material;
    /// <summary>
    /// Defaults to 0 and is sent as the z of _GradientAlpha, next to alphaIn.
    /// </summary>
    public float alphaOut;

    public bool cloneMaterial = true;
    public Vector2 lensCenter = new Vector2(0.5f, 0.5f);
    public Vector2 lensScale = new Vector2(1.1f, 1.1f);
    public Vector2 lensRadius = new Vector2(0.5f, 0.5f);
    public Vector2 lensGradient = new Vector2(0.01f, 0.01f);
    public float alphaIn = 1f;

    public void UpdateMaterial ()
    {
        if (material != null)
        {
            // Radii are sent as reciprocals, e.g. radius 0.5 gives 2. A zero or negative radius
            // becomes 100000, which keeps the value finite instead of dividing by zero.
            Vector4 centerRadius = new Vector4 (lensCenter.x, lensCenter.y, lensRadius.x > 0 ? 1.0f / lensRadius.x :  100000f, lensRadius.y > 0 ? 1.0f / lensRadius.y :  100000f);
            Vector4 gradientAlpha = new Vector4 (lensGradient.x, lensGradient.y, alphaOut, alphaIn);
            // Scale is also inverted (1.1 gives about 0.909), with 0 for non-positive input, and
            // the center is sent a second time in zw.
            Vector4 scale = new Vector4 (lensScale.x > 0 ? 1.0f / lensScale.x: 0, lensScale.y > 0 ? 1.0f / lensScale.y : 0, lensCenter.x, lensCenter.y);

            material.SetVector ("_CenterRadius", centerRadius);
            material.SetVector ("_GradientAlpha", gradientAlpha);
            material.SetVector ("_Scale", scale);

        }

    }

    public void InitMaterial ()
    {
        if (material == null)
        {
            RawImage rawImage = GetComponent<RawImage>();
            if (rawImage)
            {
                material = rawImage.material;
            }
        }
        if (material == null)
        {
            MeshRenderer r = GetComponent<MeshRenderer>();
            if (r)
            {
                material = r.sharedMaterial;
            }
        }

        if (material != null)
        {
            // Instantiate makes a copy, so the vectors set by UpdateMaterial stay off the shared
            // material asset.
            if (cloneMaterial)
            {
                material = Instantiate (material);
            }
            RawImage rawImage = GetComponent<RawImage>();
            if (rawImage)
            {
                rawImage.material = material;
            }
            MeshRenderer r = GetComponent<MeshRenderer>();
            if (r)
            {
                r.sharedMaterial = material;
            }
        }
    }
    // Use this for initialization
    void Start () {
        InitMaterial ();
        UpdateMaterial ();
    }
	
	// Update is called once per frame
	void Update () {
        UpdateMaterial();
    }
}
