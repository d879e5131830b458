using UnityEngine;
using System;

[ExecuteInEditMode()]
public class GUIMain : MonoBehaviour
{
    public bool _enalbeGUILayout;
    public bool _freezeGUI;
    public GUISkin _guiSkin;
    public Texture2D _bgTexture;
    public bool _visibleDummyDraw;
    public Texture2D _dummyTexture;
    public GUIStateHandler _eventHandler;
    public GUIComponentGroup[] _guiComponentGroupList;
    public string _copySrcComponentGroupName;
    public string _insertAfterComponentGroupName;
    public visibleGUIComponentGroup[] _visibleComponentGroupList;
    public NonFreezableGUIComponentGroup[] _nonFreezableComponentGroupList;
    public int _defaultScreenWidth = 960;
    public int _defaultScreenHeight = 640;
    public float _guiRatio = 1.5f;
    public static Vector3 _scale = Vector3.one;

    
    public static GUIStyle _defaultStyle = null;
	public static GUIStyle _middleLeftLabel = null;                         //左中对齐
	public static GUIStyle _middleLeftNumLabel = null; 
	public static GUIStyle _middleLeftNum2Label = null;
	public static GUIStyle _middleCenterLabel = null;                       //水平垂直居中对齐
	public static GUIStyle _middleCenterNumLabel = null;
	public static GUIStyle _middleCenterNum2Label = null;
	public static GUIStyle _middleRightLabel = null;                        //右中对齐
	public static GUIStyle _middleRightNumLabel = null; 
	public static GUIStyle _middleRightNum2Label = null;
	public static GUIStyle _upperLeftLabel = null;                          //左上角对齐
	public static GUIStyle _popupTipLabel = null;   

    static GUIMain _instance = null;
    Vector3 _touchPoint = Vector3.zero;
    Vector3 _tmpScreenPositon = Vector3.zero;
    int _preScreenWidth;
    int _preScreenHeight;
    Rect _guiDrawRect;
    GUISkin _oldGUISkin;
    GUIStyle _guiStyle;
    GUIComponentGroup _curScrollGUIComponentGroup = null;
    Matrix4x4 _matrix;
    Matrix4x4 _oldMatrix;
    bool _preFrameDragging = false;
    bool _dragging = false;
    Rect _screenRect;
    bool _delaySetUnusedResourceNull = false;
    bool _reloadVisibleGroupResource = false;

    #region Awake & Start & OnDestroy
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        
        int i = 0;
        _guiStyle = _guiSkin.customStyles[i++];
		_defaultStyle = _guiStyle;
        _middleLeftLabel = _guiSkin.customStyles[i++];
        _middleLeftNumLabel = _guiSkin.customStyles[i++];
        _middleLeftNum2Label = _guiSkin.customStyles[i++];
        _middleCenterLabel = _guiSkin.customStyles[i++];
        _middleCenterNumLabel = _guiSkin.customStyles[i++];
        _middleCenterNum2Label = _guiSkin.customStyles[i++];
        _middleRightLabel = _guiSkin.customStyles[i++];
        _middleRightNumLabel = _guiSkin.customStyles[i++];
        _middleRightNum2Label = _guiSkin.customStyles[i++];
        _upperLeftLabel = _guiSkin.customStyles[i++];
		_popupTipLabel = _guiSkin.customStyles[i++];
		
        _screenRect = new Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
        useGUILayout = _enalbeGUILayout;
    }

    public static GUIMain Instance
    {
        get
        {
            return _instance;
        }
    }

    void Start()
    {
        _guiDrawRect.width = _defaultScreenWidth;
        _guiDrawRect.height = _defaultScreenHeight;
        screenSizeChanged();
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
    #endregion

    public bool EnableGUILayout
    {
        set
        {
            useGUILayout = _enalbeGUILayout = value;
        }
        get
        {
            return _enalbeGUILayout;
        }
    }
    public Matrix4x4 OldMatrix
    {
        get
        {
            return _oldMatrix;
        }
    }

    void Update()
    {
        if (_preScreenWidth != UnityEngine.Screen.width || _preScreenHeight != UnityEngine.Screen.height)
        {
            screenSizeChanged();
        }

        if (_delaySetUnusedResourceNull)
        {
            _delaySetUnusedResourceNull = false;
            newVisibleComponentGroup(true);
        }
    }

    void OnGUI()
    {
        //draw B.G
        if (_bgTexture != null)
        {
            GUI.DrawTexture(_screenRect, _bgTexture);
        }
        else
        {
            GUI.DrawTexture(_screenRect, _dummyTexture);
        }


        //draw gui
        _oldGUISkin = GUI.skin;
        _oldMatrix = GUI.matrix;
        GUI.skin = _guiSkin;
        GUI.matrix = _matrix;
        _preFrameDragging = false;
        if (!_freezeGUI)
        {
            drawFreezableGUI();
        }
        else
        {
            if (Event.current.type != EventType.Repaint)
            {
                EventType type = Event.current.type;
                Event.current.type = EventType.Ignore;
                drawFreezableGUI();
                Event.current.type = type;
            }
            else
            {
                drawFreezableGUI();
            }
            
            drawNonFreezableGUI();
        }
        GUI.matrix = _oldMatrix;
        GUI.skin = _oldGUISkin;
    }

    void drawNonFreezableGUI()
    {
        int nonFreezableComponentGroupCount = _nonFreezableComponentGroupList.Length;
        for (int k = 0; k < nonFreezableComponentGroupCount; k++)
        {
            if (!_nonFreezableComponentGroupList[k]._visible)
            {
                continue;
            }

            if (_nonFreezableComponentGroupList[k]._guiComponentGroupData != null)
            {
                drawGUI(_nonFreezableComponentGroupList[k]._guiComponentGroupData._componentGroupdList);
            }
        }
    }

    void drawFreezableGUI()
    {
        drawGUI(_guiComponentGroupList);
    }

    void drawGUI(GUIComponentGroup[] guiComponentGroupList)
    {
        handleScrollEvent(guiComponentGroupList);

        int groupCount = guiComponentGroupList.Length;
        for (int i = 0; i < groupCount; i++)
        {
            GUIComponentGroup componentGroup = guiComponentGroupList[i];

            //check visible
            if (!componentGroup._visible)
            {
                continue;
            }

            GUI.BeginGroup(componentGroup._groupRect);
            if (componentGroup._shareGUIComponentGroupData != null)
            {
                drawGUI(componentGroup._shareGUIComponentGroupData._componentGroupdList);
            }
            drawGUIComponentGroup(componentGroup);
            GUI.EndGroup();
        }
    }
    public void drawGUIComponent(GUIComponentGroup componentGroup, int index, GUIComponent component, int componentListIndex)
    {
        Rect drawRect = component._rect;
        string groupName = componentGroup._groupName;
        string name = component._name;

        //offset for list item
        if (componentGroup._listItemGroup)
        {
            drawRect.x += index * componentGroup._listItemDetail._nextItemDeltaX;
            drawRect.y += index * componentGroup._listItemDetail._nextItemDeltaY;
        }


        if (component._type == GUIComponent.ComponentType.TEXTURE)
        {
            GUI.DrawTexture(drawRect, component._texture2DList[0]);
        }
        else if (component._type == GUIComponent.ComponentType.STRETCH_TEXTURE)
        {
            GUI.DrawTexture(drawRect, component._texture2DList[0]);
        }
        else if (component._type == GUIComponent.ComponentType.SCALABLE_TEXTURE)
        {
            drawScaleTexture(drawRect, component._texture2DList[0]);
        }
        else if (component._type == GUIComponent.ComponentType.TEXTURE_9)
        {
            drawTexture9(drawRect, component._texture2DList);
        }
        else if (component._type == GUIComponent.ComponentType.BUTTON)
        {
            _guiStyle.normal.background = component._texture2DList[0];
            _guiStyle.active.background = component._texture2DList[1];
            if (component._disabled)
            {
                if (component._texture2DList.Length < 3 || component._texture2DList[2] == null)
                {
                    _guiStyle.normal.background = _guiStyle.active.background;
                }
                else
                {
                    _guiStyle.normal.background = component._texture2DList[2];
                    _guiStyle.active.background = component._texture2DList[2];
                }
                GUI.DrawTexture(drawRect, _guiStyle.normal.background);
            }
            else
            {
                if (GUI.Button(drawRect, string.Empty, _guiStyle))
                {
                    onButtonPressed(componentGroup, index, component);
                }
            }
        }
        else if (component._type == GUIComponent.ComponentType.TOGGLE_BUTTON)
        {
            _guiStyle.normal.background = null;
            _guiStyle.active.background = null;
            GUI.DrawTexture(drawRect, component._texture2DList[0]);
            Texture2D t = component._selected ? component._texture2DList[1] : component._texture2DList[0];
            if (component._disabled)
            {
                GUI.Toggle(drawRect, component._selected, t, _guiStyle);
            }
            else
            {
                bool newValue = GUI.Toggle(drawRect, component._selected, t, _guiStyle);
                if (newValue != component._selected)
                {
                    component._selected = newValue;
                    onButtonPressed(componentGroup, index, component);
                }
                else
                {
                    component._selected = newValue;
                }
            }
        }
        else if (component._type == GUIComponent.ComponentType.OPTION_BUTTON)
        {
            if (componentGroup._selectedComponentIndex == -1)
            {
                _guiStyle.normal.background = component._texture2DList[0];
                _guiStyle.active.background = component._texture2DList[1];
            }
            else if (componentGroup._selectedComponentIndex == componentListIndex)
            {
                _guiStyle.normal.background = component._texture2DList[1];
                _guiStyle.active.background = component._texture2DList[1];
            }
            else
            {
                _guiStyle.normal.background = component._texture2DList[0];
                _guiStyle.active.background = component._texture2DList[0];
            }
            if (GUI.Button(drawRect, string.Empty, _guiStyle))
            {
                if (!component._disabled)
                {
                    componentGroup._selectedComponentIndex = componentListIndex;
                    onButtonPressed(componentGroup, index, component);
                }
            }
        }
        else if (component._type == GUIComponent.ComponentType.LIST_ITEM)
        {
            if (componentGroup._selectedComponentIndex == -1)
            {
                _guiStyle.normal.background = component._texture2DList[0];
                _guiStyle.active.background = component._texture2DList[1];
            }
            else if (componentGroup._selectedComponentIndex == (index << 16) + componentListIndex)
            {
                _guiStyle.normal.background = component._texture2DList[1];
                _guiStyle.active.background = component._texture2DList[1];
            }
            else
            {
                _guiStyle.normal.background = component._texture2DList[0];
                _guiStyle.active.background = component._texture2DList[0];
            }
            if (GUI.Button(drawRect, string.Empty, _guiStyle))
            {
                if (!_preFrameDragging && _curScrollGUIComponentGroup != componentGroup)
                {
                    componentGroup._selectedComponentIndex = (index << 16) + componentListIndex;
                    onListItemPressed(componentGroup, index, component);
                }
            }
        }
        else if (component._type == GUIComponent.ComponentType.DUMMY_TEXTURE || component._type == GUIComponent.ComponentType.DUMMY_STRETCH_TEXTURE)
        {
            if (_eventHandler == null || !_eventHandler.onDummyDrawComponent(componentGroup, index, component))
            {
                if (component._texture2DList.Length > 0 && component._texture2DList[0] != null)
                {
                    GUI.DrawTexture(drawRect, component._texture2DList[0]);
                }
                else if (_visibleDummyDraw)
                {
                    GUI.DrawTexture(drawRect, _dummyTexture);
                }
            }
        }
        else if (component._type == GUIComponent.ComponentType.DUMMY_BUTTON)
        {
            if (_eventHandler == null || !_eventHandler.onDummyDrawComponent(componentGroup, index, component))
            {
                if (component._texture2DList.Length > 0 && component._texture2DList[0] != null)
                {
                    GUI.DrawTexture(drawRect, component._texture2DList[0]);
                }
                else if (_visibleDummyDraw)
                {
                    GUI.DrawTexture(drawRect, _dummyTexture);
                }
            }
            if (drawDummyButton(drawRect))
            {
                onButtonPressed(componentGroup, index, component);
            }
        }
    }
    public void drawGUIComponentGroup(GUIComponentGroup componentGroup)
    {
        int startDisplayIndex = 0;
        int endDisplayIndex = 1;
        int componentCountInGroup = componentGroup._guiComponentList.Length;


        //check list group visible
        if (componentGroup._listItemGroup)
        {
            endDisplayIndex = componentGroup._listItemDetail._curItemCount;
            if (componentGroup._listItemDetail._verticalScroll && componentGroup._listItemDetail._nextItemDeltaY > 0)
            {
                startDisplayIndex = Mathf.Max(Mathf.FloorToInt((-componentGroup._listItemDetail._scrolledY) / componentGroup._listItemDetail._nextItemDeltaY), 0);
                endDisplayIndex = Mathf.Min(Mathf.CeilToInt((componentGroup._groupRect.height - componentGroup._listItemDetail._scrolledY) / componentGroup._listItemDetail._nextItemDeltaY), endDisplayIndex);
            }
            else if (!componentGroup._listItemDetail._verticalScroll && componentGroup._listItemDetail._nextItemDeltaX > 0)
            {
                startDisplayIndex = Mathf.Max(Mathf.FloorToInt((-componentGroup._listItemDetail._scrolledX) / componentGroup._listItemDetail._nextItemDeltaX), 0);
                endDisplayIndex = Mathf.Min(Mathf.CeilToInt((componentGroup._groupRect.width - componentGroup._listItemDetail._scrolledX) / componentGroup._listItemDetail._nextItemDeltaX), endDisplayIndex);
            }
        }


        for (int index = startDisplayIndex; index < endDisplayIndex; index++)
        {
            for (int i = 0; i < componentCountInGroup; i++)
            {

                GUIComponent component = componentGroup._guiComponentList[i];
                if (!component._visible)
                {
                    continue;
                }

                drawGUIComponent(componentGroup, index, component, i);
            }
        }
    }
    void handleScrollEvent(GUIComponentGroup[] guiComponentGroupList)
    {
        if (Event.current.type != EventType.Repaint)
        {
            if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag)
            {
                if (Event.current.button == 0)
                {
                    if (_curScrollGUIComponentGroup == null || _touchPoint == Vector3.zero)
                    {
                        for (int i = guiComponentGroupList.Length - 1; i >= 0; i--)
                        {

                            if (!guiComponentGroupList[i]._visible)
                            {
                                continue;
                            }

                            if (!guiComponentGroupList[i]._listItemGroup && !guiComponentGroupList[i]._scrollViewlistItemGroup)
                            {
                                continue;
                            }

                            Vector3 screenMousePos = Event.current.mousePosition;
                            if (guiComponentGroupList[i]._groupRect.Contains(screenMousePos))
                            {
                                _dragging = false;
                                _touchPoint = screenMousePos;
                                _curScrollGUIComponentGroup = guiComponentGroupList[i];
                                break;
                            }
                        }
                    }
                }
            }
            else if (Event.current.type == EventType.MouseUp)
            {
                if (Event.current.button == 0)
                {
                    _preFrameDragging = _preFrameDragging || _dragging;
                    _dragging = false;
                    _touchPoint = Vector3.zero;
                    _curScrollGUIComponentGroup = null;
                }
            }


            if (_curScrollGUIComponentGroup != null && _touchPoint != Vector3.zero)
            {
                if (!_curScrollGUIComponentGroup._listItemDetail._disableScroll)
                {
                    Vector3 screenMousePos = Event.current.mousePosition;
                    float deltaX = screenMousePos.x - _touchPoint.x;
                    float deltaY = screenMousePos.y - _touchPoint.y;
                    if (Mathf.Abs(deltaY) > 5 || Mathf.Abs(deltaX) > 5)
                    {
                        _dragging = true;
                        _touchPoint = screenMousePos;
                        if (_curScrollGUIComponentGroup._listItemGroup)
                        {
                            onScroll(_curScrollGUIComponentGroup, deltaX, deltaY);
                        }
                        else if (_curScrollGUIComponentGroup._scrollViewlistItemGroup)
                        {
                            _curScrollGUIComponentGroup._listItemDetail._scrolledX -= deltaX;
                            _curScrollGUIComponentGroup._listItemDetail._scrolledY -= deltaY;
                        }
                    }
                }
            }
        }
    }

    public bool drawNormalButton(GUIComponentGroup componentGroup, int listItemIndex, GUIComponent component)
    {
        _guiStyle.normal.background = component._texture2DList[0];
        if (component._texture2DList.Length > 1 && component._texture2DList[1] != null)
        {
            _guiStyle.active.background = component._texture2DList[1];
        }
        else
        {
            _guiStyle.active.background = component._texture2DList[0];
        }
        if (GUI.Button(component._rect, string.Empty, _guiStyle))
        {
            onButtonPressed(componentGroup, listItemIndex, component);
            return true;
        }
        return false;
    }

    public void playButtonSound()
    {
        if (!GameConfig.EnableSoundEffect)
        {
            return;
        }

        if (audio != null)
        {
            audio.Play();
        }
    }

    public bool drawDummyButton(Rect drawRect)
    {
        _guiStyle.normal.background = null;
        _guiStyle.active.background = null;
        if (GUI.Button(drawRect, string.Empty, _guiStyle))
        {
            playButtonSound();
            return true;
        }
        return false;
    }

    public void drawScaleTexture(Rect drawRect, Texture2D t)
    {
        if (t == null)
        {
            return;
        }
        int halfWidth = t.width / 2;
        int halfHeight = t.height / 2;
        _guiStyle.border.left = halfWidth - 2;
        _guiStyle.border.top = halfHeight - 2;
        _guiStyle.border.right = halfWidth + 2;
        _guiStyle.border.bottom = halfHeight + 2;
        _guiStyle.normal.background = t;
        GUI.Box(drawRect, string.Empty, _guiStyle);
        _guiStyle.border = new RectOffset(0, 0, 0, 0);
    }

    public void drawTexture9(Rect drawRect, Texture2D[] t)
    {
        if (t == null)
        {
            return;
        }
        GUI.BeginGroup(drawRect);

        Rect tmpRect = drawRect;

        //for Mid
        tmpRect.x = 15;
        tmpRect.y = 15;
        tmpRect.width = drawRect.width - 30;
        tmpRect.height = drawRect.height - 30;
        GUI.DrawTexture(tmpRect, t[4]);

        //for top-left
        tmpRect.x = 0;
        tmpRect.y = 0;
        tmpRect.width = t[0].width;
        tmpRect.height = t[0].height;
        GUI.DrawTexture(tmpRect, t[0]);

        //for top-right
        tmpRect.x = drawRect.width - t[2].width;
        tmpRect.width = t[2].width;
        tmpRect.height = t[2].height;
        GUI.DrawTexture(tmpRect, t[2]);

        //for top-mid
        tmpRect.x = t[0].width;
        tmpRect.width = drawRect.width - t[0].width - t[2].width;
        tmpRect.height = t[1].height;
        GUI.DrawTexture(tmpRect, t[1]);

        //for mid-left
        tmpRect.x = 0;
        tmpRect.y = t[0].height;
        tmpRect.height = drawRect.height - t[0].height - t[6].height;
        tmpRect.width = t[3].width;
        GUI.DrawTexture(tmpRect, t[3]);

        //for mid-right
        tmpRect.x = drawRect.width - t[5].width;
        tmpRect.width = t[5].width;

        GUI.DrawTexture(tmpRect, t[5]);

        //for bottom-left
        tmpRect.x = 0;
        tmpRect.y = drawRect.height - t[6].height;
        tmpRect.width = t[6].width;
        tmpRect.height = t[6].height;
        GUI.DrawTexture(tmpRect, t[6]);

        //for bottom-right
        tmpRect.x = drawRect.width - t[8].width;
        tmpRect.width = t[8].width;
        tmpRect.height = t[8].height;
        GUI.DrawTexture(tmpRect, t[8]);

        //for bottom-mid
        tmpRect.x = t[6].width;
        tmpRect.width = drawRect.width - t[6].width - t[8].width;
        tmpRect.height = t[7].height;
        GUI.DrawTexture(tmpRect, t[7]);

        GUI.EndGroup();
    }

    void screenSizeChanged()
    {
        Vector3 s = Vector3.one;
        Vector3 translate = Vector3.zero;
        if (_defaultScreenWidth * UnityEngine.Screen.height >= UnityEngine.Screen.width * _defaultScreenHeight)
        {
            s.y = s.x = 1.0f * UnityEngine.Screen.width / _defaultScreenWidth;
            translate.y = (UnityEngine.Screen.height - _defaultScreenHeight * s.y) / 2;
        }
        else
        {
            s.y = s.x = 1.0f * UnityEngine.Screen.height / _defaultScreenHeight;
            translate.x = (UnityEngine.Screen.width - _defaultScreenWidth * s.x) / 2;
        }
        _scale = s;
        _matrix = Matrix4x4.TRS(translate, Quaternion.identity, s);
        _preScreenWidth = UnityEngine.Screen.width;
        _preScreenHeight = UnityEngine.Screen.height;
    }

    public void onButtonPressed(GUIComponentGroup componentGroup, int index, GUIComponent component)
    {
        if (_eventHandler != null)
        {
            _eventHandler.onButtonPressed(componentGroup, index, component);
        }
        playButtonSound();
    }

    public void onListItemPressed(GUIComponentGroup componentGroup, int index, GUIComponent component)
    {
        EditorLog("[" + componentGroup._groupName + ":" + index + ":" + component._name + "] pressed");
        if (_eventHandler != null)
        {
            _eventHandler.onListItemPressed(componentGroup, index, component);
        }
        playButtonSound();
    }

    public void fixScrollPos(GUIComponentGroup componentGroup, bool forceReset)
    {
        GUIMain.ListItemDetail listItemDetail = componentGroup._listItemDetail;
        if (forceReset)
        {
            resetScrollPos(componentGroup);
        }
        else
        {
            float oldScrolledX = listItemDetail._scrolledX;
            float oldScrolledY = listItemDetail._scrolledY;
            float maxScrolledX = listItemDetail._curItemCount * listItemDetail._nextItemDeltaX - componentGroup._groupRect.width;
            float maxScrolledY = listItemDetail._curItemCount * listItemDetail._nextItemDeltaY - componentGroup._groupRect.height;
            resetScrollPos(componentGroup);
            onScroll(componentGroup, -Mathf.Min(maxScrolledX, -oldScrolledX), -Mathf.Min(maxScrolledY, -oldScrolledY));
        }
    }
    public void resetScrollPos(GUIComponentGroup componentGroup)
    {
        GUIMain.ListItemDetail listItemDetail = componentGroup._listItemDetail;
        int componentCountInGroup = componentGroup._guiComponentList.Length;
        for (int i = 0; i < componentCountInGroup; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            component._rect.x -= listItemDetail._scrolledX;
            component._rect.y -= listItemDetail._scrolledY;
        }
        listItemDetail._scrolledX = 0;
        listItemDetail._scrolledY = 0;
    }
    public void onScroll(GUIComponentGroup componentGroup, float deltaX, float deltaY)
    {
        GUIMain.ListItemDetail listItemDetail = componentGroup._listItemDetail;

        //check bound
        for (int i = 0; i < 1; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            if (listItemDetail._verticalScroll)
            {
                if (component._rect.y + deltaY > listItemDetail._padding.y)
                {
                    return;
                }
                if (component._rect.y + listItemDetail._curItemCount * listItemDetail._nextItemDeltaY + deltaY < componentGroup._groupRect.height - listItemDetail._padding.height)
                {
                    return;
                }
            }
            else
            {
                if (component._rect.x + deltaX > listItemDetail._padding.x)
                {
                    return;
                }
                if (component._rect.x + listItemDetail._curItemCount * listItemDetail._nextItemDeltaX + deltaX < componentGroup._groupRect.width - listItemDetail._padding.width)
                {
                    return;
                }
            }
        }

        //correct x or y
        float correctedX = 0;
        float correctedY = 0;
        if (listItemDetail._verticalScroll)
        {
            correctedX = deltaY / listItemDetail._nextItemDeltaY * listItemDetail._nextItemDeltaX;
        }
        else
        {
            correctedY = deltaX / listItemDetail._nextItemDeltaX * listItemDetail._nextItemDeltaY;
        }

        //compute totalScrolled
        if (listItemDetail._verticalScroll)
        {
            listItemDetail._scrolledY += deltaY;
            listItemDetail._scrolledX += correctedX;
        }
        else
        {
            listItemDetail._scrolledX += deltaX;
            listItemDetail._scrolledY += correctedY;
        }

        //do scroll
        int componentCountInGroup = componentGroup._guiComponentList.Length;
        for (int i = 0; i < componentCountInGroup; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            if (listItemDetail._verticalScroll)
            {
                component._rect.y += deltaY;
                component._rect.x += correctedX;
            }
            else
            {
                component._rect.x += deltaX;
                component._rect.y += correctedY;
            }
        }
    }


    private Vector3 mousePositionToScreenPosition(Vector3 mousePosition)
    {
        _tmpScreenPositon.x = mousePosition.x;
        _tmpScreenPositon.y = UnityEngine.Screen.height - mousePosition.y;
        _tmpScreenPositon.z = mousePosition.z;
        return _tmpScreenPositon;
    }

    public GUIComponentGroup getGUIComponentGroup(string name)
    {
        int componentGroupCount = _guiComponentGroupList.Length;
        for (int i = 0; i < componentGroupCount; i++)
        {
            GUIComponentGroup componentGroup = _guiComponentGroupList[i];
            if (componentGroup._groupName == name)
            {
                return componentGroup;
            }
        }
        return null;
    }

    public NonFreezableGUIComponentGroup getNonFreezableGUIComponentGroup(string name)
    {
        int nonFreezableComponentGroupCount = _nonFreezableComponentGroupList.Length;
        for (int i = 0; i < nonFreezableComponentGroupCount; i++)
        {
            NonFreezableGUIComponentGroup nodeComponentGroup = _nonFreezableComponentGroupList[i];
            if (nodeComponentGroup._name == name)
            {
                return nodeComponentGroup;
            }
        }
        return null;
    }

    public GUIComponent getGUIComponent(GUIComponentGroup componentGroup, string componentName)
    {
        if (componentGroup == null)
        {
            return null;
        }
        int componentCountInGroup = componentGroup._guiComponentList.Length;
        for (int i = 0; i < componentCountInGroup; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            if (component._name == componentName)
            {
                return component;
            }
        }
        return null;
    }

    public void setGUIComponentSelectState(GUIComponentGroup componentGroup, string componentName, bool state)
    {
        if (componentGroup == null)
        {
            return;
        }
        int componentCountInGroup = componentGroup._guiComponentList.Length;
        for (int i = 0; i < componentCountInGroup; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            if (component._name == componentName)
            {
                component._selected = state;
                return;
            }
        }
    }

    public void setGUIComponentDsiableState(GUIComponentGroup componentGroup, string componentName, bool state)
    {
        if (componentGroup == null)
        {
            return;
        }
        int componentCountInGroup = componentGroup._guiComponentList.Length;
        for (int i = 0; i < componentCountInGroup; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            if (component._name == componentName)
            {
                component._disabled = state;
                return;
            }
        }
    }

    public void selectGUIComponent(GUIComponentGroup componentGroup, string componentName)
    {
        if (componentGroup == null)
        {
            return;
        }
        int componentCountInGroup = componentGroup._guiComponentList.Length;
        for (int i = 0; i < componentCountInGroup; i++)
        {
            GUIComponent component = componentGroup._guiComponentList[i];
            if (component._name == componentName)
            {
                componentGroup._selectedComponentIndex = i;
                return;
            }
        }
    }

    public bool isDraging(GUIComponentGroup componentGroup)
    {
        return _preFrameDragging || (_dragging && _curScrollGUIComponentGroup == componentGroup);
    }

    public GUIStyle getGUIStyle()
    {
        return _guiStyle;
    }

    public void setVisibleComponentGroup(string visibleComponentGroupName)
    {
        int visibleComponentGroupCount = _visibleComponentGroupList.Length;
        for (int i = 0; i < visibleComponentGroupCount; i++)
        {
            visibleGUIComponentGroup visibleComponentGroup = _visibleComponentGroupList[i];
            if (visibleComponentGroup._name == visibleComponentGroupName)
            {
                visibleComponentGroup._visible = true;
            }
            else
            {
                visibleComponentGroup._visible = false;
            }
        }
        newVisibleComponentGroup();
    }

    public void setFreezeGUI(bool flag)
    {
        _freezeGUI = flag;
    }
    public void setNonFreezableComponentGroup(string nonFreezableComponentGroupName)
    {
        //find target
        int targetIndex = -1;
        int componentGroupCount = _nonFreezableComponentGroupList.Length;
        for (int i = 0; i < componentGroupCount; i++)
        {
            NonFreezableGUIComponentGroup componentGroup = _nonFreezableComponentGroupList[i];
            if (componentGroup._name == nonFreezableComponentGroupName)
            {
                componentGroup._visible = true;
                targetIndex = i;
            }
            else
            {
                componentGroup._visible = false;
            }
        }
        _freezeGUI = (targetIndex != -1);
    }
    void newVisibleComponentGroup(bool setResourceUnusedNull = false)
    {
        visibleGUIComponentGroup visibleGroup = null;
        int visibleComponentGroupCount = _visibleComponentGroupList.Length;
        for (int i = 0; i < visibleComponentGroupCount; i++)
        {
            if (_visibleComponentGroupList[i]._visible)
            {
                visibleGroup = _visibleComponentGroupList[i];
                break;
            }
        }
        if (visibleGroup != null)
        {
            int groupCount = _guiComponentGroupList.Length;
            for (int i = 0; i < groupCount; i++)
            {
                GUIComponentGroup componentGroup = _guiComponentGroupList[i];
                bool groupVisible = false;
                bool groupPending = false;
                int checkGroupCount = visibleGroup._guiComponentGroupNameList.Length;
                for (int j = 0; j < checkGroupCount; j++)
                {
                    if (visibleGroup._guiComponentGroupNameList[j] == componentGroup._groupName)
                    {
                        groupVisible = true;
                        break;
                    }
                }
                checkGroupCount = visibleGroup._pendingGuiComponentGroupNameList.Length;
                for (int j = 0; j < checkGroupCount; j++)
                {
                    if (visibleGroup._pendingGuiComponentGroupNameList[j] == componentGroup._groupName)
                    {
                        groupPending = true;
                        break;
                    }
                }
                if (!setResourceUnusedNull)
                {
                    componentGroup._visible = groupVisible;
                }
                checkGroupCount = componentGroup._guiComponentList.Length;
                for (int j1 = 0; j1 < checkGroupCount; j1++)
                {
                    GUIComponent component = componentGroup._guiComponentList[j1];
                    for (int k = 0; k < component._texture2DList.Length && k < component._texturePathList.Length; k++)
                    {
                        if (!string.IsNullOrEmpty(component._texturePathList[k]))
                        {
                            if (groupVisible || groupPending)
                            {
                                if (component._texture2DList[k] == null)
                                {
                                    component._texture2DList[k] = Resources.Load("GUIMain/" + component._texturePathList[k], typeof(Texture2D)) as Texture2D;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    [ContextMenu("Test_CallPopupBox1")]
    public void callBuyCashBox()
    {
        //edit content
        GUIMain.NonFreezableGUIComponentGroup cashGoldChangeGroup = getNonFreezableGUIComponentGroup("CashGoldChange");
        cashGoldChangeGroup._guiComponentGroupData._componentGroupdList[2]._visible = true;
        cashGoldChangeGroup._guiComponentGroupData._componentGroupdList[1]._visible = false;
        //open panel
        GUIMain.Instance.setNonFreezableComponentGroup("CashGoldChange");
        GUIMain.Instance.setFreezeGUI(true);
    }

    [ContextMenu("Test_CallPopupBox2")]
    public void callBuyGoldBox()
    {
        //edit content
        GUIMain.NonFreezableGUIComponentGroup cashGoldChangeGroup = getNonFreezableGUIComponentGroup("CashGoldChange");
        cashGoldChangeGroup._guiComponentGroupData._componentGroupdList[2]._visible = false;
        cashGoldChangeGroup._guiComponentGroupData._componentGroupdList[1]._visible = true;
        //open panel
        GUIMain.Instance.setNonFreezableComponentGroup("CashGoldChange");
        GUIMain.Instance.setFreezeGUI(true);
    }

    void EditorLog(string msg)
    {
    }

    [Serializable]
    public class ListItemDetail
    {
        public bool _disableScroll = false;
        public bool _verticalScroll = false;
        public float _nextItemDeltaX = 0;
        public float _nextItemDeltaY = 0;
        public int _maxDisplayItemCount = 0;
        public int _curItemCount = 0;
        public Rect _padding = new Rect(0, 0, 0, 0);//left  top  right  down
        public float _scrolledX = 0;
        public float _scrolledY = 0;
    }

    [Serializable]
    public class GUIComponent
    {
#if UNITY_EDITOR
        public bool _folding = true;
#endif

        public string _name;
        public bool _selected;
        public bool _disabled;
        public ComponentType _type;
        public Texture2D[] _texture2DList;
        public string[] _texturePathList;
        
        public Rect _rect;

        [NonSerialized]
        public bool _checked = false;

        public bool _visible = true;
        public enum ComponentType
        {
            TEXTURE = 0,
            BUTTON = 1,
            OPTION_BUTTON = 2,  //single selection
            LIST_ITEM = 3,  //single selection
            DUMMY_TEXTURE = 4,    //no texture, just like a hole, ex: the dead zone of a joystick.
            TOGGLE_BUTTON = 5,
            DUMMY_BUTTON = 6,
            SCALABLE_TEXTURE = 7,
            STRETCH_TEXTURE = 8,            
            TEXTURE_9 = 9,
            DUMMY_STRETCH_TEXTURE = 10
        };
    }

    [Serializable]
    public class GUIComponentGroup
    {
        public string _groupName;
        public Rect _groupRect;
        public GUIComponentGroupData _shareGUIComponentGroupData;
        public bool _listItemGroup;
        public bool _scrollViewlistItemGroup;
        public GUIMain.ListItemDetail _listItemDetail;
        public GUIComponent[] _guiComponentList;

        //runtime
        public bool _visible = true;
        public int _selectedComponentIndex = -1;    //single selection
    }

    [Serializable]
    public class visibleGUIComponentGroup
    {
        public string _name;
        public bool _visible;
        public string[] _guiComponentGroupNameList;
        public string[] _pendingGuiComponentGroupNameList;
    }

    [Serializable]
    public class NonFreezableGUIComponentGroup
    {
        public string _name;
        public bool _visible;
        public GUIComponentGroupData _guiComponentGroupData;
    }
}
