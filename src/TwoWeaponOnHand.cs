using UnityEngine;

/// <summary>
/// This controls the two weapon on hand model for dual wielding character
/// </summary>
[AddComponentMenu("weapon bullet/TwoWeaponOnHand")]
public class TwoWeaponOnHand : AbstractWeaponOnHand
{
    // The weapon for the left character hand
    public WeaponOnHand weaponOnHandLeftPrfab;

    // The weapon for the right character hand
    public WeaponOnHand weaponOnHandRightPrfab;

    // The weapon for the left character hand instance
    private WeaponOnHand weaponOnHandLeftInst;

    // The weapon for the right character hand instance
    private WeaponOnHand weaponOnHandRightInst;

    /// <summary>
    /// Both hand instances are separate objects created by the getters, so they have to be
    /// destroyed here or they outlive this component.
    /// </summary>
    void OnDestroy()
    {
        if (weaponOnHandLeftInst != null)
        {
            Object.Destroy(weaponOnHandLeftInst.gameObject);
        }
        if (weaponOnHandRightInst != null)
        {
            Object.Destroy(weaponOnHandRightInst.gameObject);
        }
    }

    /// <summary>
    /// Gets the weapon on hand for the character left hand.
    /// </summary>
    /// <value>returned weaponOnHand.</value>
    public WeaponOnHand weaponOnHandLeft
    {
        get
        {
            // The hand is instantiated lazily on first access, so any call below can create it,
            // and after destruction the next access makes a new copy.
            if (weaponOnHandLeftInst == null)
            {
                weaponOnHandLeftInst = Object.Instantiate(weaponOnHandLeftPrfab) as WeaponOnHand;
            }
            return weaponOnHandLeftInst;
        }
    }

    /// <summary>
    /// Gets the weapon on hand for the character right hand.
    /// </summary>
    /// <value>returned weaponOnHand.</value>
    public WeaponOnHand weaponOnHandRight
    {
        get
        {
            if (weaponOnHandRightInst == null)
            {
                weaponOnHandRightInst = Object.Instantiate(weaponOnHandRightPrfab) as WeaponOnHand;
            }
            return weaponOnHandRightInst;
        }
    }

    // Use this for initialization
    public override void OnStart()
    {
        // Going through the getters instead of the fields makes sure both instances exist before
        // they are started.
        weaponOnHandLeft.OnStart();
        weaponOnHandRight.OnStart();
    }

    // Update is called once per frame
    public override void OnUpdate()
    {
        weaponOnHandLeft.OnUpdate();
        weaponOnHandRight.OnUpdate();
    }

    /// <summary>
    /// Start a swing on both weapons.
    /// </summary>
    /// <param name="animationComponent">The animation component playing the swing.</param>
    /// <param name="animName">Name of the swing animation.</param>
    public override void startSwing(Animation animationComponent, string animName)
    {
        weaponOnHandLeft.startSwing(animationComponent, animName);
        weaponOnHandRight.startSwing(animationComponent, animName);
    }

    /// <summary>
    /// Stop the weapon swinging
    /// </summary>
    public override void stopSwing()
    {
        weaponOnHandLeft.stopSwing();
        weaponOnHandRight.stopSwing();
    }

    /// <summary>
    /// Turns the trail on for both hands (0), the left hand (1) or the right hand (2).
    /// </summary>
    public override void trailOn(int handPos = 0)
    {
        // A handPos of 0 means both hands, 1 the left and 2 the right; any other value does
        // nothing. Each hand is then passed 0 for its whole trail.
        if (handPos == 0 || handPos == 1)
        {
            weaponOnHandLeft.trailOn(0);
        }
        if (handPos == 0 || handPos == 2)
        {
            weaponOnHandRight.trailOn(0);
        }
    }

    public override void trailOff(int handPos = 0)
    {
        if (handPos == 0 || handPos == 1)
        {
            weaponOnHandLeft.trailOff(0);
        }
        if (handPos == 0 || handPos == 2)
        {
            weaponOnHandRight.trailOff(0);
        }
    }

    /// <summary>
    /// Uses the same hand code as the trail methods: 0 for both hands, 1 for the left, 2 for the
    /// right.
    /// </summary>
    public override void rendererOn(int handPos = 0)
    {
        if (handPos == 0 || handPos == 1)
        {
            weaponOnHandLeft.rendererOn(0);
        }
        if (handPos == 0 || handPos == 2)
        {
            weaponOnHandRight.rendererOn(0);
        }
    }

    public override void rendererOff(int handPos = 0)
    {
        if (handPos == 0 || handPos == 1)
        {
            weaponOnHandLeft.rendererOff(0);
        }
        if (handPos == 0 || handPos == 2)
        {
            weaponOnHandRight.rendererOff(0);
        }
    }

    /// <summary>
    /// Hooks the weaponOnHand to the character hand.
    /// </summary>
    /// <param name="bipRoot">Bip root.</param>
    /// <param name="attachModelPrefab">Attach model prefab.</param>
    /// <param name="weaponRare">Weapon rare.</param>
    /// <param name="attachModelPrefab2">Attach model prefab2.</param>
    public override bool equip(Transform bipRoot, Transform attachModelPrefab = null, int weaponRare = 0, Transform attachModelPrefab2 = null, WeaponOnHandParam weaponOnHandParam = null)
    {
        bool isValidEquip = true;
        // With the short-circuit "&&", the left hand is only equipped while the result is still
        // true, which it always is at this point.
        isValidEquip = isValidEquip && weaponOnHandLeft.equip(bipRoot, attachModelPrefab, weaponRare, null, weaponOnHandParam);
        // The non-short-circuit "&" makes the right hand always equip, even when the left failed,
        // so both hands are attached or at least tried.
        isValidEquip = isValidEquip & weaponOnHandRight.equip(bipRoot, attachModelPrefab2, weaponRare, null, weaponOnHandParam);
        // Hands flagged as not equipped are still equipped first and then hidden with forceDisable
        // set, so the instances still exist for later calls.
        if (isValidEquip && weaponOnHandParam != null)
        {
            if (weaponOnHandParam.rightHandDontEquip)
            {
                weaponOnHandRight.forceDisable = true;
                weaponOnHandRight.gameObject.SetActiveRecursively(false);
            }
            if (weaponOnHandParam.leftHandDontEquip)
            {
                weaponOnHandLeft.forceDisable = true;
                weaponOnHandLeft.gameObject.SetActiveRecursively(false);
            }
        }

        //hack to fix the race condition issue on attachment pooling, change parent of this gameObject to the pooled parent
        if (isValidEquip && weaponOnHandRight.transform.parent != this)
        {
            this.transform.parent = weaponOnHandRight.transform.parent;
        }
        return isValidEquip;
    }

    /// <summary>
    /// Search for enhance particle emitter
    /// </summary>
    /// <returns>Array of transform to ParticleEmitter that is used by enhance particle</returns>
    public override Transform[] getEnhanceParticleEmitter()
    {
        Transform[] leftEmitter = weaponOnHandLeft.getEnhanceParticleEmitter();
        Transform[] rightEmitter = weaponOnHandRight.getEnhanceParticleEmitter();

        // A null result from a hand is treated as empty so the two arrays can be joined.
        if (leftEmitter == null)
        {
            leftEmitter = new Transform[0];
        }
        if (rightEmitter == null)
        {
            rightEmitter = new Transform[0];
        }

        // Left emitters come first, then right. For example, 2 left and 3 right give 5 entries,
        // with the right ones starting at index 2.
        Transform[] result = new Transform[leftEmitter.Length + rightEmitter.Length];
        leftEmitter.CopyTo(result, 0);
        rightEmitter.CopyTo(result, leftEmitter.Length);

        // An empty combined array is returned as null, so callers get the same "nothing found"
        // result as from a single hand.
        if (result.Length > 0)
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// Search for transform that contain an array of ParticleEmitter that is used to set energy level of the slots
    /// </summary>
    /// <returns>Array of transform containing one or more ParticleEmitter used for slots energy</returns>
    public override Transform[] getSlotsParticleEmitter()
    {
        Transform[] leftEmitter = weaponOnHandLeft.getSlotsParticleEmitter();
        Transform[] rightEmitter = weaponOnHandRight.getSlotsParticleEmitter();

        // Same merge as for the enhance emitters: null counts as empty, left entries come first,
        // and an empty result becomes null.
        if (leftEmitter == null)
        {
            leftEmitter = new Transform[0];
        }
        if (rightEmitter == null)
        {
            rightEmitter = new Transform[0];
        }

        Transform[] result = new Transform[leftEmitter.Length + rightEmitter.Length];
        leftEmitter.CopyTo(result, 0);
        rightEmitter.CopyTo(result, leftEmitter.Length);

        if (result.Length > 0)
        {
            return result;
        }
        return null;
    }
}
