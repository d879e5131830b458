using UnityEngine;

public class TestAdditiveAnimation : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Put walk in a lower layer.
		animation["Walk"].layer = 1;
		animation["Walk"].wrapMode = WrapMode.Loop;
		
		// Setup mixing transforms
		Transform leftUpLegTransform = transform.Find("Reference/Hips/LeftUpLeg");
		Transform rightUpLegTransform = transform.Find("Reference/Hips/RightUpLeg");
		Transform hipsTransform = transform.Find("Reference/Hips");
		
		Transform refTransform = transform.Find("Reference");
		
		// Non-recursive for Reference and Hips, so the walk drives those bones alone; the legs are
		// added with their children.
		animation["Walk"].AddMixingTransform (refTransform, false);
		animation["Walk"].AddMixingTransform(hipsTransform, false);
		
		animation["Walk"].AddMixingTransform(leftUpLegTransform);
		animation["Walk"].AddMixingTransform(rightUpLegTransform);
		
		// Put the hit in a higher layer
		animation["L.HitA"].layer = 2;
		animation["L.HitA"].wrapMode = WrapMode.Loop;
		Transform spine = transform.Find("Reference/Hips/Spine");
		// The hit affects only the spine and its children, leaving the legs to the walk.
		animation["L.HitA"].AddMixingTransform(spine);
		
		animation.Play("Walk");
		// Both play at once because they sit on different layers.
		animation.Play("L.HitA");
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
