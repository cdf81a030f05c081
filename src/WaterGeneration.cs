/*
 * Animates water with a scrolling Perlin noise texture that is regenerated every frame while the
 * renderer is visible. At shader level 30 or above, the texture is handed to the material's
 * _WaterMap. Below that, the mesh vertices are displaced on the CPU and the alternate material is
 * used instead. In that case scale and strength are read from the original material before it is
 * swapped out.
 */
using UnityEngine;

public class WaterGeneration : MonoBehaviour
{
	const int RESOLUTION = 64;
	const float SCALE = 10;
	const float SPEED = 0.25f;

    Texture2D _water;
    public Material _altMaterial;
    bool _vertexShader;
    Mesh _mesh;
    Vector3[] _verts;
    float _scale, _strength;

    bool _update;

	void Start()
    {
        // Level 30 is Shader Model 3.0; below it the noise is applied to the mesh on the CPU.
        _vertexShader = SystemInfo.graphicsShaderLevel >= 30;

        _water = new Texture2D(RESOLUTION, RESOLUTION);

        if (_vertexShader)
        {
            renderer.material.SetTexture("_WaterMap", _water);
        }
        else
        {
            // These are read before the swap below, because afterwards sharedMaterial is
            // _altMaterial and the values would come from it.
            _scale = renderer.sharedMaterial.GetFloat("_Scale");
            _strength = renderer.sharedMaterial.GetFloat("_Strength");
            renderer.sharedMaterial = _altMaterial;
            _mesh = GetComponent<MeshFilter>().mesh;
            // The undisplaced vertices are kept so each rebuild starts from the rest shape instead
            // of stacking offsets.
            _verts = _mesh.vertices;
        }
        
        Generate();
    }

    void Generate()
    {
        Color[] colors = new Color[RESOLUTION * RESOLUTION];

		for(int x = 0; x < RESOLUTION; x++)
		{
			for(int y = 0; y < RESOLUTION; y++)
			{
				// Time.time*SPEED is added to both coordinates, which scrolls the noise
				// diagonally. E.g. x 32 at time 0 samples noise coordinate 5.0.
				colors[x + RESOLUTION * y] = Mathf.PerlinNoise(
					(float)x / RESOLUTION * SCALE + Time.time * SPEED, (float)y / RESOLUTION * SCALE + Time.time * SPEED) * Color.white;
			}
		}

        _water.SetPixels(colors);
        _water.Apply();

        if(!_vertexShader)
        {
            RebuildMesh();
        }
    }

    void RebuildMesh()
    {
        Vector3[] verts = new Vector3[_verts.Length];
        for (int i = 0; i < verts.Length; i++)
        {
            verts[i] = _verts[i];
            Vector3 world = transform.TransformPoint(_verts[i]);
            Vector2 uv = new Vector2(world.x * _scale, world.z * _scale);
            // Red in 0..1 maps to an offset of -strength/2..+strength/2. E.g. strength 2 and red
            // 0.75 lift z by 0.5.
            verts[i].z += _water.GetPixelBilinear(uv.x, uv.y).r * _strength - _strength * 0.5f;
        }
        _mesh.vertices = verts;
    }

	void Update()
	{
        // _update is set only by the visibility callbacks, so hidden water is not regenerated.
        if (!_update) return;
        Generate();
	}

    void OnBecameVisible()
    {
        _update = true;
    }

    void OnBecameInvisible()
    {
        _update = false;
    }
}
