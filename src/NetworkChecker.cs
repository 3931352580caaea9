/*
 * Polls InternetHelper.Available on every frame and raises the static OnUp event when connectivity
 * returns. CheckConnection is a one-off gate that runs a callback only when the check passes.
 * Because OnUp is static, subscribers hear from every NetworkChecker instance.
 */
using System;
using UnityEngine;

public class NetworkChecker : MonoBehaviour
{
    // ========================================
    // EVENTS
    // ========================================

    public delegate void NewtworkReachabilityAction();

    public static event NewtworkReachabilityAction OnUp;


    // ========================================
    // FIELDS
    // ========================================

    private bool isConnected;


    private void Start()
    {
    }

    private void Update()
    {
        bool connection = InternetHelper.Available();
        if (connection)
        {
            // OnUp fires only on the false-to-true transition; isConnected starts false, so the
            // first successful check fires it once.
            if (!this.isConnected)
            {
                this.isConnected = true;

                if (OnUp != null)
                {
                    OnUp();
                }

            }
        }
        else
        {
            this.isConnected = false;
        }
    }


    public static void CheckConnection(System.Action networkLiveMethod, System.Action errorCallback = null)
    {
        if (!InternetHelper.Available())
        {

            // The dialog is shown before errorCallback runs, and networkLiveMethod is not called
            // on this path.
            main.ui.show_confirm(null, "bank_screen.network_problem_error", "bank_screen.error_title", "confirm_window.ok_btn", string.Empty, true);

			if (errorCallback != null)
			{
                errorCallback();
			}

        }
        else
        {
            networkLiveMethod ();
        }
    }

}
