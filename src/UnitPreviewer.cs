/*
 * Shows a character model for a CharAttrib through a dedicated camera drawn inside a GUI
 * rectangle, and lets a left-button drag rotate the view. setPendingCharAttrib clones each request
 * and either starts it at once or holds it as the single queued request. A newer request replaces
 * the queued one and reports false to its callback, and Update starts the queued request once the
 * running load ends. The static loadChar coroutine loads resources, spawns a Unit with physics and
 * control disabled, and passes it to onLoadFinish, which frees the previous unit.
 * loadingCharInProgress keeps loads one at a time and is cleared on every exit path.
 */
using UnityEngine;
using System.Collections;

public class UnitPreviewer : MonoBehaviour
{
	/// <summary>
	/// Every unit spawns at the origin with no rotation; the drag rotation in drawGUI is applied to
	/// this component's transform instead.
	/// </summary>
	static Vector3 unitPosition = Vector3.zero;
	static Quaternion unitRotation = Quaternion.identity;
	/// <summary>
	/// Degrees of rotation per GUI unit of mouse drag.
	/// </summary>
	const float DRAG_ANGULAR_SPEED = 0.4f;
	public Unit playerUnitPrefab;
    public Camera viewCamera;

	public InvItemInfo[] equipItemInfo = new InvItemInfo[5];

    public bool isLoadResInProgress() { return loadingCharInProgress; }

    bool hasPendingChar = false;
    public CharAttrib pendingChar;
    public delegate void FinishLoadNotify(bool success);
    FinishLoadNotify pendingFinishNotify = null;

    bool loadingCharInProgress = false;

    void OnEnable()
    {
        // Clears the held-button bit so that a drag begun before the component was disabled is not
        // continued.
        lastMouseDownButtonFlag = 0;
    }
    
    void OnDisable()
    {
        hasPendingChar = false;
        pendingChar = null;
        // A load coroutine stopped by deactivation never reaches its own exit paths; one that only
        // sees the component disabled ends by itself.
        if (!gameObject.active)
            loadingCharInProgress = false;
        freeCurUnit();
    }

    public void setPendingCharAttrib(CharAttrib charAttrib, FinishLoadNotify finishNotify)
    {
        if (hasPendingChar && pendingFinishNotify != null)
            pendingFinishNotify(false);
	    // The load and the spawned unit own this clone, and every later freeRes call acts on it,
	    // leaving the caller's CharAttrib untouched.
	    pendingChar =  charAttrib.Clone();
        pendingFinishNotify = finishNotify;
        hasPendingChar = true;

        // With no load running, the request starts now and the pending slot is emptied; otherwise
        // it waits for Update.
        if (!loadingCharInProgress)
        {
            loadingCharInProgress = true;
            StartCoroutine(loadChar(pendingChar, this, pendingFinishNotify));
            pendingChar = null;
            pendingFinishNotify = null;
            hasPendingChar = false;
        }
    }

    /// <summary>
    /// Static, so it receives the target previewer as an argument and checks that it still exists
    /// before touching it. Every failure path reports false and clears the previewer's busy flag.
    /// Resource loading steps through the clone's loadRes enumerator, yielding each of its values
    /// from this coroutine.
    /// </summary>
    private static IEnumerator loadChar(CharAttrib clonedCharAttrib, UnitPreviewer destPreviewer, FinishLoadNotify finishNotify)
    {
        // A clone whose resources are already loading is rejected rather than waited on.
        if (clonedCharAttrib.isLoadResInProgress())
        {
            Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but in progress",clonedCharAttrib.charInfo.name));
            if (finishNotify != null)
                finishNotify(false);
            if (destPreviewer)
                destPreviewer.loadingCharInProgress = false;
            yield break;
        }
        if (!clonedCharAttrib.isLoadResFinish())
        {
            var charAttribEnumtor = clonedCharAttrib.loadRes();
            while (charAttribEnumtor.MoveNext())
                yield return charAttribEnumtor.Current;
        }
        else if (clonedCharAttrib.isLoadResSuccess())
        {
            // Resources were already loaded, so the count is raised to balance the freeRes made
            // when this unit is later discarded.
            clonedCharAttrib.addLoadResRefCount();
        }
        if (!clonedCharAttrib.isLoadResSuccess())
        {
            Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but failed", clonedCharAttrib.charInfo.name));
            if (finishNotify != null)
                finishNotify(false);
            if (destPreviewer)
                destPreviewer.loadingCharInProgress = false;
            yield break;
        }

        // The previewer may have been destroyed, deactivated or disabled during loading; in that
        // case the resources are released instead of spawning a unit.
        if (!destPreviewer || !destPreviewer.gameObject.active || !destPreviewer.enabled)
        {
            clonedCharAttrib.freeRes();
            if (finishNotify != null)
                finishNotify(false);
            if (destPreviewer)
                destPreviewer.loadingCharInProgress = false;
            yield break;
        }

		Unit newUnit = Instantiate(destPreviewer.playerUnitPrefab, unitPosition, unitRotation) as Unit;
		CharAttribCPN charAttribCPN = newUnit.gameObject.GetComponent<CharAttribCPN>();
        charAttribCPN.charAttrib = clonedCharAttrib;
        
        // Keeps the preview unit out of physics and player control.
        newUnit.collider.enabled = false;
        newUnit.rigidbody.useGravity = false;
        newUnit.unitControllerComponent.enabled = false;

        // Waits for the Unit to report start-up done, then one fixed update, before disabling it.
        // The previewer is checked again afterwards, because this wait spans frames.
        while (!newUnit.OnStartDone)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForFixedUpdate();
        newUnit.enabled = false;
        if (!destPreviewer || !destPreviewer.gameObject.active || !destPreviewer.enabled)
        {
            GameObject.Destroy(newUnit.gameObject);
            clonedCharAttrib.freeRes();
            if (finishNotify != null)
                finishNotify(false);
            if (destPreviewer)
                destPreviewer.loadingCharInProgress = false;
            yield break;
        }
        // onLoadFinish frees any unit already shown before keeping the new one.
        destPreviewer.onLoadFinish(newUnit);
        if (finishNotify != null)
            finishNotify(true);
        destPreviewer.loadingCharInProgress = false;
    }
	
	public void freeCurUnit()
	{
		// With nothing shown this returns at once, so the calls from OnDisable and onLoadFinish
		// are harmless when no unit exists.
		if (curUnit == null)
			return;
        
		// The CharAttrib is read before the object is destroyed, and its resources are released
		// only afterwards.
		CharAttrib charAttrib = curUnit.gameObject.GetComponent<CharAttribCPN>().charAttrib;
		curUnit.gameObject.SetActiveRecursively(false);
		GameObject.Destroy(curUnit.gameObject);
		curUnit = null;
		charAttrib.freeRes();
	}

	Unit curUnit;
	// Update is called once per frame
	void Update ()
	{
        // Starts the queued request once the running load has cleared the busy flag.
        if (hasPendingChar && !loadingCharInProgress)
        {
            loadingCharInProgress = true;
            StartCoroutine(loadChar(pendingChar, this, pendingFinishNotify));
            pendingFinishNotify = null;
            pendingChar = null;
            hasPendingChar = false;
        }
	}

    void onLoadFinish(Unit newUnit)
    {
        freeCurUnit();
        if (newUnit != null)
            curUnit = newUnit;
    }

    //绘图GUI
    public void drawGUI(Rect drawRect)
    {
        if (Event.current.type == EventType.Repaint && viewCamera != null)
        {
            // Converts GUI coordinates to screen pixels and flips y, because camera pixelRect
            // counts from the bottom. Example: with no GUI matrix or group on a 640-high screen, a
            // rect from y 100 to 300 gives a pixelRect from y 340 to 540.
            Vector2 minPoint = GUIUtility.GUIToScreenPoint(new Vector2(drawRect.x, drawRect.y));
            Vector2 maxPoint = GUIUtility.GUIToScreenPoint(new Vector2(drawRect.xMax, drawRect.yMax));
            viewCamera.pixelRect = Rect.MinMaxRect(minPoint.x, Screen.height - maxPoint.y, maxPoint.x, Screen.height - minPoint.y);
            // Renders only on Repaint, so the camera draws once per GUI pass at the rect's current
            // position.
            viewCamera.Render();
        }

        if (enabled && GUI.enabled)
        {
            // Rotates only while the left button is held and the press began inside drawRect; the
            // distance is measured from the previous mouse event's position.
            if (Event.current.type == EventType.MouseDrag && Event.current.button == 0 && (lastMouseDownButtonFlag != 0))
            {
                if (drawRect.Contains(GUIUtility.ScreenToGUIPoint(startMouseDownScreenPos)))
                {
                    Vector2 dragDist = Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
                    Vector3 preAngle = transform.eulerAngles;
                    // Euler x comes back in the range 0 to 360, so values above 180 become
                    // negative before the pitch is clamped to 0 to 90; yaw wraps into 0 to 360.
                    if (preAngle.x > 180)
                        preAngle.x -= 360;
                    preAngle.x = Mathf.Clamp(preAngle.x + dragDist.y * DRAG_ANGULAR_SPEED, 0, 90);
                    preAngle.y = Mathf.Repeat(preAngle.y + dragDist.x * DRAG_ANGULAR_SPEED, 360);
                    preAngle.z = 0;
                    transform.eulerAngles = preAngle;
                }
            }
            if(Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag)
            {
                if(Event.current.button == 0)
                {
                    lastMouseDownScreenPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
                    // The start position is recorded only on the first press or drag after a
                    // release, so the inside-rect test uses where the drag began.
                    if ((lastMouseDownButtonFlag & 0x01) == 0)
                    {
                        startMouseDownScreenPos = lastMouseDownScreenPos;
                    }
                    lastMouseDownButtonFlag |= 0x01;
                }
            }
            else if(Event.current.type == EventType.MouseUp)
            {
                if(Event.current.button == 0)
                    lastMouseDownButtonFlag &= ~(0x01);
            }
        }
    }
	
	//测试载入角色
	[ContextMenu ("testPendingChar")]
	public void testPendingChar()
	{
		// Sends the inspector's pendingChar through the normal request path, which clones it.
		if(pendingChar.charInfo != null)
            setPendingCharAttrib(pendingChar,null);
	}

	//生成装备
	[ContextMenu ("setEquipmentFromInfo")]
	public void setEquipmentFromInfo()
	{
		if(equipItemInfo != null)
		{
			// Copies each non-null equipItemInfo entry into the same slot of pendingChar's
			// equipment, stopping at whichever ends first: the slot count, the equipment array or
			// the info array.
			for(int i = 0; i < CharAttrib.EQUIP_SLOT_COUNT; i++)
			{
				if(i >= pendingChar.equipment.Length || i >= equipItemInfo.Length)
					break;
				if(equipItemInfo[i] != null)
				{
					pendingChar.equipment[i] = InvItemData.createItemData(equipItemInfo[i], 1,0);
				}
			}
		}
	}

	/// <summary>
	/// Bit 0 is set while the left button is held, as seen through drawGUI events.
	/// </summary>
	int lastMouseDownButtonFlag = 0;
    Vector2 lastMouseDownScreenPos;
    Vector2 startMouseDownScreenPos;
}
