/*
 * Draws a draggable debug window, only in debug or development builds, whose DEBUG button expands
 * one toggle per HUD widget. DoMyWindow writes the toggle states into hudWidgets, and Update reads
 * them each frame. After the first touch, Update instantiates each enabled widget's prefab once
 * and destroys the instance of each disabled one.
 */
using UnityEngine;

public class HUDMenu : MonoBehaviour
{
    [HideInInspector]
    public static float ratioX;
    [HideInInspector]
    public static float ratioY;

    public HUDComponents[] hudWidgets;
    public GUISkin menuSkin;

    public Vector2 targetResolution = new Vector2(960f, 640f);
    Rect menuBtnRect = new Rect(10, 10, 100, 40);
    private Rect menuWindowRect;
    bool showMenu = false;
    private bool fpsActive, heapActive, memActive, consoleActive;
    bool firstTouchDone = false;

    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        //If build is not debug|development build - disable the menu
        if (!Debug.isDebugBuild)
            gameObject.SetActive(false);
        // This height is only a starting value, because DoMyWindow recomputes it on every GUI
        // pass. With a toggle fixedHeight of 30, the collapsed window gets (30 + 10) * 2 = 80.
        menuWindowRect = new Rect(10, 60, 120, ((menuSkin.toggle.fixedHeight + 10) * hudWidgets.Length));

    }

    void Start()
    {
        ratioX = Screen.width / targetResolution.x;
        ratioY = Screen.height / targetResolution.y;
    }

    // Update is called once per frame
    void Update()
    {
        // Widgets stay closed until a touch with exactly one finger begins, and the flag is never
        // cleared.
        if (!firstTouchDone && Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
                firstTouchDone = true;
        }
        foreach (HUDComponents hudWidget in hudWidgets)
        {
            if (hudWidget.isActive && firstTouchDone)
                OpenWidget(hudWidget.prefab);
            else
                if (GameObject.Find(hudWidget.prefab.name))
                    Destroy(GameObject.Find(hudWidget.prefab.name));
        }
    }

    private void OpenWidget(Transform prefab)
    {
        if (!GameObject.Find(prefab.name))
        {
            var instance = Instantiate(prefab) as Transform;
            instance.name = prefab.name;
            // Other instances become children of this DontDestroyOnLoad object, so they survive
            // scene loads with it.
            if (prefab.name != "EventRecorder")
                instance.transform.parent = this.transform;
        }
    }

    void OnGUI()
    {
        // The scaled matrix lets window rects be written in targetResolution coordinates.
        GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(ratioX, ratioY, 1));
        // GUI.Window returns the dragged rect, and storing it keeps the window where it was
        // dropped.
        menuWindowRect = GUI.Window(0, menuWindowRect, DoMyWindow, string.Empty, menuSkin.window);
    }

    void DoMyWindow(int windowID)
    {
        // Collapsed, the window is two rows high. Expanded, it has one row for the button plus one
        // per widget.
        int localHUDLength = 2;
        if (GUILayout.Button("DEBUG", menuSkin.button))
            showMenu = !showMenu;
        if (showMenu)
        {
            localHUDLength = hudWidgets.Length + 1;
            for (int i = 0; i < hudWidgets.Length; i++)
            {
                hudWidgets[i].isActive = GUILayout.Toggle(hudWidgets[i].isActive, hudWidgets[i].button_name, menuSkin.toggle);
            }
        }
        menuWindowRect.height = ((menuSkin.toggle.fixedHeight + 10) * localHUDLength);
        // DragWindow is called last so the button and toggles receive their clicks first.
        GUI.DragWindow();

    }
    public Rect Scale(Rect rect, float scaleFactor)
    {
        /* Scales a rectangle by a scale factor.
         * 
         *  Returns the new rectangle. */

        Rect scaledRect = new Rect(rect.x * scaleFactor,
                                   rect.y * scaleFactor,
                                   rect.width * scaleFactor,
                                   rect.height * scaleFactor);
        return scaledRect;
    }
    public int Scale(int ratio)
    {
        /* Divides the smaller screen side by ratio.
         *
         * ratio - The divisor; on zero the ratio itself is returned. */

        int CALC = ratio;

        try
        {
            // This is integer division, so a 1280x720 screen with ratio 4 gives 720 / 4 = 180.
            CALC = Mathf.Min(Screen.height, Screen.width) / ratio;
        }

        catch (System.DivideByZeroException exeption)
        {
            // Show some message on division by zero error.
            Debug.Log("Division by zero : " + exeption.Message);
        }

        return CALC;
    }
    public bool isTablet()
    {
        float indentWidth = Screen.width / Screen.dpi;
        float indentHeight = Screen.height / Screen.dpi;
        // This is the physical diagonal in inches. A 1920x1200 screen at 320 dpi gives 6 by 3.75,
        // about 7.08, which counts as a tablet.
        double indentDiagonal = Mathf.Sqrt(Mathf.Pow(indentWidth, 2) + Mathf.Pow(indentHeight, 2));
        if (indentDiagonal >= 6)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    public void HideMenuItems()
    {
        // The window shrinks on the next GUI pass, when DoMyWindow recomputes its height.
        showMenu = false;
    }
}
