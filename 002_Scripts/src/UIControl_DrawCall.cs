using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
// Owns a GameObject with a MeshFilter/MeshRenderer; the sprites and labels below it (up to nested DrawCalls)
// are batched into its mesh, one quad each, rebuilt when flagged.
public class UIControl_DrawCall : UIControl_Container {

	private GameObject gameObject;
	private MeshRenderer meshRenderer;
	private Material _sharedMaterial;
	private Material _uniqueMaterial;
	private bool needsRebuild = true;

	private Vector2 buildOrigin;
	private List<Vector3> vertices = new List<Vector3>();
	private List<Vector2> uvs = new List<Vector2>();
	private List<Color> colors = new List<Color>();
	private List<int> triangles = new List<int>();


	#region GameObject and materials

	public bool hasGameObject {
		get { return gameObject != null; }
	}


	public GameObject GetGameObject() {
		if (gameObject == null) {
			gameObject = new GameObject(id != null ? id : "UIControl_DrawCall");
			gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterial = sharedMaterial;
			gameObject.transform.parent = FindBestParentGameObject().transform;

			// uniqueMaterial calls GetGameObject again, but gameObject is already set here, so it
			// does not recurse. Only the unique copy gets the forced shader.
			if (info.forceShader != null)
				uniqueMaterial.shader = Shader.Find(info.forceShader);

			ForceUpdateGameObjectPosition();
			// The new mesh is empty until rebuilt.
			needsRebuild = true;
		}

		return gameObject;
	}


	public UITextureAtlas atlas {
		get { return UISystem.GetTextureAtlas(info.atlasId, true); }
	}


	// info.materialPath, else a UITransparent material showing info.customTexture or the atlas texture
	public Material sharedMaterial {
		get {
			if (_sharedMaterial == null) {
				// A missing path or a non-material resource yields null and falls through to the
				// default material.
				_sharedMaterial = (info.materialPath != null) ? Resources.Load(info.materialPath) as Material : null;

				if (_sharedMaterial == null) {
					_sharedMaterial = new Material(Shader.Find("UITransparent"));
					if (info.customTexture != null)
						_sharedMaterial.mainTexture = Resources.Load(info.customTexture) as Texture;
					else if (atlas != null)
						_sharedMaterial.mainTexture = atlas.LoadTexture();
				}
			}

			return _sharedMaterial;
		}
	}


	public Material uniqueMaterial {
		get {
			if (_uniqueMaterial == null) {
				// GetGameObject runs before meshRenderer is used, since it creates the renderer.
				_uniqueMaterial = new Material(sharedMaterial);
				GetGameObject();
				meshRenderer.sharedMaterial = _uniqueMaterial;
			}

			return _uniqueMaterial;
		}
	}


	public void ForceShader(string shaderName) {
		// Storing the shader in the info lets a GameObject recreated later by GetGameObject apply
		// it again.
		if (info.forceShader != shaderName)
			MakeInfoUnique().forceShader = shaderName;

		uniqueMaterial.shader = Shader.Find(shaderName);
	}


	public void AttachAnimation(string animResourcePath) {
		AnimationClip clip = Resources.Load(animResourcePath) as AnimationClip;
		if (clip == null)
			return;

		Animation animation = GetGameObject().AddComponent<Animation>();
		animation.AddClip(clip, clip.name);
		animation.Play(clip.name);
	}


	// Static GameObjects keep their place unless forced
	public void UpdateGameObjectPosition() {
		if (gameObject != null && !gameObject.isStatic)
			ForceUpdateGameObjectPosition();
	}


	public void ForceUpdateGameObjectPosition() {
		Vector2 p = ComputeGameObjectPosition();
		GetGameObject().transform.localPosition = new Vector3(p.x, p.y, CalcZOffset());
	}

	#endregion


	#region Tree

	public UIControl CreateAndAddControl(string templateId, bool realign) {
		return Add(UISystem.CreateControl(templateId), realign);
	}


	public override void OnAdd() {
		base.OnAdd();

		if (gameObject != null) {
			gameObject.transform.parent = FindBestParentGameObject().transform;
			UpdateGameObjectPosition();
		}
	}


	public override void OnRemove() {
		base.OnRemove();

		if (gameObject != null) {
			Object.Destroy(gameObject);
			gameObject = null;
			// A later GetGameObject then makes a fresh unique material for the new object.
			_uniqueMaterial = null;
		}
	}


	public override void Update() {
		base.Update();

		if (needsRebuild)
			Rebuild();

		if (gameObject != null) {
			UpdateGameObjectPosition();
			// A hidden branch only disables the renderer; the mesh is kept.
			meshRenderer.enabled = BranchVisible();
		}
	}

	#endregion


	#region Mesh

	public void SetNeedsRebuild() {
		needsRebuild = true;
	}


	public void Rebuild() {
		// Cleared first, so a SetNeedsRebuild during the build triggers another rebuild on the
		// next update.
		needsRebuild = false;

		vertices.Clear();
		uvs.Clear();
		colors.Clear();
		triangles.Clear();

		Rect r = ComputeRenderRect();
		// Vertices are stored relative to this DrawCall's render rect corner.
		buildOrigin = new Vector2(r.x, r.y);
		AddQuadsOfChildren(this);

		Mesh mesh = GetGameObject().GetComponent<MeshFilter>().mesh;
		// Clearing first keeps the new triangle indices from being checked against the old vertex
		// count.
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.colors = colors.ToArray();
		mesh.triangles = triangles.ToArray();
	}


	// Hidden branches and nested DrawCalls (which have their own mesh) are skipped
	private void AddQuadsOfChildren(UIControl_Container container) {
		for (int i = 0; i < container.ChildCount(); i++) {
			UIControl_Container c = container.GetChildByIndex(i) as UIControl_Container;
			// Non-container children are skipped, and a hidden container also hides its whole
			// subtree.
			if (c == null || !c.visible || c is UIControl_DrawCall)
				continue;

			// A container that is not drawable still has its children collected.
			if (c.IsDrawable())
				c.AddQuads(this);
			AddQuadsOfChildren(c);
		}
	}


	// rect is in render coordinates (y down); the quad's vertices are relative to this DrawCall
	internal void AddQuad(Rect rect, float z, Vector2 uvMin, Vector2 uvMax, Color color, bool alphaGradient) {
		int first = vertices.Count;
		// For example, a rect at (110, 40) with the origin at (100, 30) gives x0 = 10 and y0 = 10.
		float x0 = rect.x - buildOrigin.x;
		float y0 = rect.y - buildOrigin.y;

		vertices.Add(new Vector3(x0, y0, z));
		vertices.Add(new Vector3(x0 + rect.width, y0, z));
		vertices.Add(new Vector3(x0 + rect.width, y0 + rect.height, z));
		vertices.Add(new Vector3(x0, y0 + rect.height, z));

		// V is flipped: the top vertices (smaller y) get uvMax.y, since render y grows downward
		// while texture v grows upward.
		uvs.Add(new Vector2(uvMin.x, uvMax.y));
		uvs.Add(new Vector2(uvMax.x, uvMax.y));
		uvs.Add(new Vector2(uvMax.x, uvMin.y));
		uvs.Add(new Vector2(uvMin.x, uvMin.y));

		// With alphaGradient, the bottom edge (the larger y) fades to fully transparent.
		Color bottom = color;
		if (alphaGradient)
			bottom.a = 0.0f;
		colors.Add(color);
		colors.Add(color);
		colors.Add(bottom);
		colors.Add(bottom);

		// Two triangles, 0-1-2 and 0-2-3. For first = 8 this gives 8,9,10,8,10,11.
		triangles.AddRange(new int[] { first, first + 1, first + 2, first, first + 2, first + 3 });
	}

	#endregion
}
}
