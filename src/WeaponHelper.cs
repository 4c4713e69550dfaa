/*
 * Awake finds named child transforms on a weapon model (main, magazine, barrel, particle and
 * minigun points) and adds a MotionCapture to each barrel it finds. It also gives every
 * MeshRenderer under the model a kinematic Rigidbody and a BoxCollider. UnPrepareForPlayer later
 * destroys those added physics components and leaves the renderers in place. A child that is not
 * found leaves its field null.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Helper script for Weapon model. It contains possibly useful dummy objects anyone can use at any time.
/// </summary>
public class WeaponHelper : MonoBehaviourExt
{
	/// <summary>
	/// Awake assigns all of these public fields, so values set on them beforehand are replaced.
	/// </summary>
	public Transform mainDummy1, clipDummy1;
	public Transform mainDummy2, clipDummy2;
	public Transform barrelDummy1, barrelDummy2;
	public Transform miniGunBarrels;

	public MotionCapture clip1MotionCapture;
	public MotionCapture clip2MotionCapture;

	public Transform particlePosition;

	private MeshRenderer[] _meshes;
	/// <summary>
	/// Records the physics components added to each mesh, so UnPrepareForPlayer removes exactly
	/// those.
	/// </summary>
	private struct SubMeshData
	{
		public Rigidbody rigidbody;
		public BoxCollider collider;
		public MeshRenderer renderer;
	}
	private List<SubMeshData> _subMeshData = new List<SubMeshData>();
	
	private void Awake()
	{
		mainDummy1 = Util.FindChildInHierarchy(transform, "weapon1");
		mainDummy2 = Util.FindChildInHierarchy(transform, "weapon2");
		
		clipDummy1 = Util.FindChildInHierarchy(transform, "magazine1");
		clipDummy2 = Util.FindChildInHierarchy(transform, "magazine2");

		particlePosition = Util.FindChildInHierarchy(transform, "particlePosition");

		// Each barrel is looked for under its main dummy first, then under the matching magazine
		// dummy if not found there; barrel1 goes with weapon1 and magazine1, and barrel2 with
		// weapon2 and magazine2.
		barrelDummy1 = (mainDummy1 == null) ? null : Util.FindChildInHierarchy(mainDummy1, "barrel1");
		barrelDummy2 = (mainDummy2 == null) ? null : Util.FindChildInHierarchy(mainDummy2, "barrel2");

		// odd, but seems mag rifle and other's barrels are its children for some reason hence else checks...
		if (barrelDummy1 == null && clipDummy1 != null)
		{
			barrelDummy1 = Util.FindChildInHierarchy(clipDummy1, "barrel1");
		}

		if (barrelDummy2 == null && clipDummy2 != null)
		{
			barrelDummy2 = Util.FindChildInHierarchy(clipDummy2, "barrel2");
		}

		// A MotionCapture is added only where a barrel was found; otherwise the clip field stays
		// null.
		clip1MotionCapture = (barrelDummy1 == null) ? null : barrelDummy1.gameObject.AddComponent<MotionCapture>();
		clip2MotionCapture = (barrelDummy2 == null) ? null : barrelDummy2.gameObject.AddComponent<MotionCapture>();

		_meshes = GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < _meshes.Length; ++i)
		{
			_meshes[i].useLightProbes = true;

			// Each renderer's object gets a new Rigidbody and BoxCollider, and the kinematic flag
			// set below keeps physics from moving the Rigidbody.
			var data = new SubMeshData()
			{
				rigidbody = _meshes[i].gameObject.AddComponent<Rigidbody>(),
				collider = _meshes[i].gameObject.AddComponent<BoxCollider>(),
				renderer = _meshes[i]
			};

			_subMeshData.Add(data);

			data.renderer.useLightProbes = true;
			data.rigidbody.isKinematic = true;
		}

		miniGunBarrels = Util.FindChildInHierarchy(transform, "rpg_barrel");
	}

	public void UnPrepareForPlayer()
	{
		for (int i = 0; i < _subMeshData.Count; ++i)
		{
			var data = _subMeshData[i];

			if (data.rigidbody != null)
			{
				GameObject.Destroy(data.rigidbody);
				data.rigidbody = null;
			}

			if (data.collider != null)
			{
				GameObject.Destroy(data.collider);
				data.collider = null;
			}

			// SubMeshData is a struct, so the copy with nulled fields has to be written back; a
			// second call then skips the components already destroyed.
			_subMeshData[i] = data;
		}
	}
}
