using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
// Shows an instance of the prefab at info.resourcePath, placed like a control
public class UIControl_Prefab : UIControl {

	private GameObject instance;
	private string instancePath;


	// Picks one of the variants "<path>_0", "<path>_1", ... (or "<path>_1", ...), else the prefab "<path>" itself
	public static GameObject InstantiateRandomPrefab(string resourcePath) {
		List<Object> variants = new List<Object>();
		// "_0" may be absent, but the first missing index from 1 on ends the search, so variants
		// after a gap are never found.
		for (int i = 0; ; i++) {
			Object variant = Resources.Load(resourcePath + "_" + i);
			if (variant != null)
				variants.Add(variant);
			else if (i > 0)
				break;
		}

		// Random.Range with ints excludes its upper bound, so every variant can be picked.
		Object prefab = (variants.Count > 0) ? variants[Random.Range(0, variants.Count)] : Resources.Load(resourcePath);
		return (prefab != null) ? Object.Instantiate(prefab) as GameObject : null;
	}


	public override void Update() {
		base.Update();

		// A changed path, null included, replaces the instance. A null path leaves no instance.
		if (instancePath != info.resourcePath) {
			DestroyInstance();
			instancePath = info.resourcePath;
			instance = (instancePath != null) ? InstantiateRandomPrefab(instancePath) : null;
			if (instance != null)
				instance.transform.parent = FindBestParentGameObject().transform;
		}

		if (instance != null) {
			Vector2 p = ComputeGameObjectPosition();
			instance.transform.localPosition = new Vector3(p.x, p.y, CalcZOffset());
			// The instance is active only while the control's branch is visible.
			instance.SetActive(BranchVisible());
		}
	}


	public override void OnRemove() {
		base.OnRemove();
		DestroyInstance();
		// Clearing the path lets a later Update make a new instance.
		instancePath = null;
	}


	private void DestroyInstance() {
		if (instance != null) {
			Object.Destroy(instance);
			instance = null;
		}
	}
}
}
