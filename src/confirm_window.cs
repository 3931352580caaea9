/*
 * Modal confirm dialog with a header, a message and accept, decline and close buttons. show()
 * treats its text arguments as localization keys and localizes them, picks a one-button or
 * two-button layout, puts the caller's callback on the shared delegate and activates the window.
 * Each button invokes that delegate with its own result, and the delegate's first target hides the
 * window again. Awake wires the three button clicks and starts the window inactive.
 */
using UnityEngine;

public class confirm_window : MonoBehaviour
{

    public enum confim_results
    {
        accept,
        decline,
        close
    }

    public delegate void on_confirm_window_close_delegate(confim_results result);

    /// <summary>
    /// In two-button mode x,y place the accept button and z,w place the decline button.
    /// </summary>
    public UnityEngine.Vector4 two_buttons_mode_positions;
    public Vector2 single_buttons_mode_positions;

    public string default_title_localization_key = "confirm_window.title";
    public string default_accept_btn_localization_key = "confirm_window.accept_btn";
    public string default_decline_btn_localization_key = "confirm_window.decline_btn";

    public UILabel header;
    public UILabel message;
    public UILabel no_label;
    public UILabel yes_label;

    public GameObject close_btn;
    public GameObject acceptIco;

    public on_confirm_window_close_delegate on_confirm_window_close;


    void Awake()
    {
        UIEventListener.Get(close_btn).onClick += _on_close_btn_click;
        // The clickable buttons are the labels' parent objects, so clicks are listened for on the
        // parents and positions are set on them.
        UIEventListener.Get(no_label.transform.parent.gameObject).onClick += _on_decline_btn_click;
        UIEventListener.Get(yes_label.transform.parent.gameObject).onClick += _on_accept_btn_click;
        // _on_close stays first in the chain (show() puts it back first), so the window hides
        // before any caller callback runs.
        on_confirm_window_close += _on_close;

        NGUITools.SetActive(this.gameObject, false);
    }
    protected void _on_close(confim_results result)
    {
        Debug.Log("on confirm window close fired");
        NGUITools.SetActive(this.gameObject, false);
    }
    /// <summary>
    /// Empty title or accept_label fall back to the default keys, and an empty decline_label
    /// switches to single-button mode with the decline button hidden and accept moved to
    /// single_buttons_mode_positions.
    /// </summary>
    public void show(on_confirm_window_close_delegate callback, string message, string title = "", string accept_label = "", string decline_label = "", bool showAcceptIco=true)
    {
        string localized_msg = Localization.Localize(message);

        if (title.Length == 0)
        {
            title = default_title_localization_key;
        }
        if (accept_label.Length == 0)
        {
            accept_label = default_accept_btn_localization_key;
        }
        if (decline_label.Length == 0)
        {
            Debug.Log("single button mode: " + decline_label);
            NGUITools.SetActive(no_label.transform.parent.gameObject, false);
            yes_label.transform.parent.localPosition = single_buttons_mode_positions;
        }
        else
        {
            Debug.Log("two buttons mode: " + yes_label);
            NGUITools.SetActive(no_label.transform.parent.gameObject, true);
            yes_label.transform.parent.localPosition = new Vector2(two_buttons_mode_positions.x, two_buttons_mode_positions.y);
            no_label.transform.parent.localPosition = new Vector2(two_buttons_mode_positions.z, two_buttons_mode_positions.w);
        }

        acceptIco.SetActive(showAcceptIco);

        if (!showAcceptIco) {
            // Without the icon the accept text is moved to its button's origin.
            yes_label.transform.localPosition = Vector2.zero;
        }
 


        string localized_title = Localization.Localize(title);
        string localized_accept = Localization.Localize(accept_label);
        string localized_decline = Localization.Localize(decline_label);

        header.text = localized_title;
        this.message.text = localized_msg;
        no_label.text = localized_decline;
        yes_label.text = localized_accept;

        // Each show() drops the callbacks of earlier shows; _on_close stays first.
        on_confirm_window_close = _on_close;
        on_confirm_window_close += callback;

        NGUITools.SetActive(this.gameObject, true);
        this.transform.localScale = Vector3.one;
        // The window sits at the parent's origin with z of -1 and unit scale.
        this.transform.localPosition = Vector3.back;

    }
    protected void _on_decline_btn_click(GameObject btn)
    {
        Debug.Log("declined clicked");
        // _on_close runs first and hides the window, then the callback from the latest show() gets
        // the result.
        if (on_confirm_window_close != null) on_confirm_window_close(confim_results.decline);
    }
    protected void _on_accept_btn_click(GameObject btn)
    {
        Debug.Log("accept clicked");
        if (on_confirm_window_close != null) on_confirm_window_close(confim_results.accept);
    }
    protected void _on_close_btn_click(GameObject btn)
    {
        Debug.Log("close clicked");
        if (on_confirm_window_close != null) on_confirm_window_close(confim_results.close);
    }
}
