/*
 * Swaps the head, body and leg skinned meshes of a character. On first use, child renderers are
 * sorted into three slots by name. A replacement is then instantiated from a prefab, bound to the
 * character's bones, and shown while the original is disabled rather than destroyed. Replacing a
 * slot again destroys the previous replacement first, so each slot holds at most one. Resetting
 * destroys the replacement and re-enables the original.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("unit/UnitPartChanger")]
public class UnitPartChanger : MonoBehaviour
{
	//部件固定为3个
	public const int BODY_PART_COUNT = 3;
	
	private SkinnedMeshRenderer[] initialSkins; //初始时的配件
	static string[] partNames = {"head", "body", "leg"};
	
	private SkinnedMeshRenderer[] replacingSkins; //替换后的配件
	private Transform backupParent;
	
	
	/// <summary>
	/// Yields the replacement when one exists, else the original found at build time, which is null
	/// when no child name matched that slot.
	/// </summary>
	public SkinnedMeshRenderer this[BodyPartEnum partId]
	{
		get
		{
			buildInitParts();
			
			return replacingSkins[(int)partId] != null ? 
				replacingSkins[(int)partId] : initialSkins[(int)partId];
		}
	}
	
	void buildInitParts()
	{
		//已经有缓存的, 则返回不走
		if(initialSkins != null)
			return;
		
		initialSkins = new SkinnedMeshRenderer[BODY_PART_COUNT];
		replacingSkins = new SkinnedMeshRenderer[BODY_PART_COUNT];
		
		IEnumerable<SkinnedMeshRenderer> skins = 
			GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer skin in skins)
		{
			for(int i = 0; i < partNames.Length; i++)
			{
				// A renderer goes to the first part name its name contains, so "head_body" lands
				// in head, and a later renderer matching the same slot overwrites an earlier one.
				if(skin.name.Contains(partNames[i]))
				{
					initialSkins[i] = skin;
					break;
				}
			}
			
			// The first renderer parent found is where parts with no original get attached; this
			// transform is the fallback.
			if(skin.transform.parent != null && backupParent == null)
			{
				backupParent = skin.transform.parent;
			}
		}
		
		if(backupParent == null)
		{
			backupParent = transform;
		}
	}

	public void replacePart(BodyPartEnum partId, SkinnedMeshRenderer partPrefab)
	{
		if(initialSkins == null)
			buildInitParts();
	
		if(replacingSkins[(int)partId] != null)
		{
			//彻底删除之前替换的物件，保证内存一致性
			Destroy(replacingSkins[(int)partId].gameObject);
			replacingSkins[(int)partId] = null;
		}
	
		SkinnedMeshRenderer initSkin = initialSkins[(int)partId];
		SkinnedMeshRenderer skin;
		if(initSkin != null)
		{
			skin = Instantiate(partPrefab, initSkin.transform.position, initSkin.transform.rotation) as SkinnedMeshRenderer;
			skin.transform.parent = initSkin.transform.parent;
			skin.gameObject.layer = initSkin.gameObject.layer;
			// Bones are matched by the prefab's bone list against this character's skeleton, so
			// the new mesh deforms with the existing rig.
			skin.bones = Unit.FindMatchBones(partPrefab.bones, Unit.FindRootBone(transform));
			
			initSkin.enabled = false;
		}
		else
		{
			//没有原始的配件可以绑定，新增一个
			skin = Instantiate(partPrefab, backupParent.TransformPoint(partPrefab.transform.localPosition), 
				backupParent.rotation * partPrefab.transform.localRotation) as SkinnedMeshRenderer;
			skin.transform.parent = backupParent;
			skin.gameObject.layer = gameObject.layer;
				
			skin.bones = Unit.FindMatchBones(partPrefab.bones, Unit.FindRootBone(transform));
		}
		replacingSkins[(int)partId] = skin;
	}
	
	public void resetPart(BodyPartEnum partId)
	{
		// Nothing happens when parts were never built or the slot has no replacement.
		if(replacingSkins == null || replacingSkins[(int)partId] == null)
			return;
	
		//彻底删除替换的物件，保证内存一致性
		Destroy(replacingSkins[(int)partId].gameObject);
		replacingSkins[(int)partId] = null;
		
		if(initialSkins[(int)partId] != null)
		{
			initialSkins[(int)partId].enabled = true;
		}
	}
}
