/*
 * Runs the bank screen: it shows both currencies, asks the bank manager for store data on the
 * configured product ids, and builds one grid item per matching available product plus a Facebook
 * sign-in reward item. A product click starts a purchase; a success is consumed, credited to the
 * player's stats and saved, a cancel only hides the loading indicator, and a failure leads to a
 * consume and another purchase attempt. Any network or payment error shows an alert whose closing
 * returns to the menu. The currency labels follow stats events added in Awake and removed in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class bank_ui : base_ui
{
    public UILabel real_currency_label;
    public UILabel research_currency_label;

    public GameObject back_btn;
    public UIGrid bank_items_grid;

    public GameObject bank_usual_item_prefab;
    public GameObject bank_bonus_item_prefab;
    public GameObject social_item_prefab;

    protected GameObject _facebook_item;
    
    protected string myFacebookId;
    
    public override void Awake()
    {
        base.Awake();

        UIEventListener.Get(back_btn).onClick += _on_back_btn_click;

        player_stats stats = main.instance.stats;

        stats.on_real_money_changed += _on_real_money_changed;
        stats.on_research_money_changed += _on_research_money_changed;

        // Called once directly so the labels show the current totals before any change event
        // arrives.
        _on_real_money_changed(stats.RealMoney);
        _on_research_money_changed(stats.ResearchMoney);
        
        // With no network or no payment support the loader is hidden here and no product request
        // is sent; otherwise the request callback hides it.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            main.instance.loader.Hide();
            _show_cant_purchase_alert("bank_screen.network_problem_error");
        }
        else if (!main.instance.bank_controller.is_can_make_payments)
        {
            main.instance.loader.Hide();
            _show_cant_purchase_alert("bank_screen.cant_make_payment_error");
        }
        else
        {
            Debug.Log("bank_ui.get_products");

            // Every configured id is requested; availability is checked only when the results
            // arrive.
            List<string> all_avaible_products_ids =
               main.instance.bank_products.Select(a => a.product_id).ToList<string>();

            string[] ids = all_avaible_products_ids.ToArray();
            main.instance.bank_controller.get_products(_on_product_list_request_done, ids );
        }
    }

    protected void _on_product_list_request_done(bank_manager.product_retrieve_results result, List<GoogleSkuInfo> products)
    {
        Debug.Log("bank_ui.on_product_list_request_done");
        main.instance.loader.Hide();

        // A result outside these three cases leaves the screen with neither items nor an alert.
        switch (result)
        {
            case bank_manager.product_retrieve_results.connection_problems:
                _show_cant_purchase_alert("bank_screen.network_problem_error");
                break;

            case bank_manager.product_retrieve_results.cant_purchase:
                _show_cant_purchase_alert("bank_screen.cant_make_payment_error");
                break;

            case bank_manager.product_retrieve_results.success:
                Debug.Log("bank_ui.product_retrieve_results.success");
                _on_product_list_recieved(products);
                break;
        }
    }
    
    protected void _on_product_list_recieved(List<GoogleSkuInfo> products)
    {   
        main.instance.loader.Hide();
        Debug.Log("bank_ui.on_product_list_recieved");

        // Sorting by productId with string CompareTo fixes the grid order whatever order the store
        // returns.
        products.Sort(compare);

        foreach (GoogleSkuInfo product in products)
        {
            bank_product_struct product_struct =
                main.instance.bank_products.FirstOrDefault<bank_product_struct>(a => a.product_id == product.productId);

            // Store products missing from the config or marked unavailable get no item; load_from
            // runs on the config struct before the item is built from it.
            if (product_struct != null && product_struct.is_avaible)
            {
                product_struct.load_from(product);

                GameObject item = _generate_bank_item(product_struct);

                UIEventListener.Get(item.transform.Find("btn_rsz").gameObject).onClick += _on_bank_item_click;
            }
        }

        _facebook_item = _append_social_item("ico_fb_60x60", 
                                             main.instance.stats.IsAuthorizedInFbNew, 
                                             main.instance.facebook_login_crystals_reward, _on_facebook_item_click, new Vector3(29, 54, 1));

        bank_items_grid.Reposition();

        // Moves the grid half a cell left and up by half of maxPerLine cells; e.g. cellWidth 200,
        // cellHeight 150 and maxPerLine 3 give (-100, 225).
        bank_items_grid.transform.localPosition = new Vector3(-bank_items_grid.cellWidth / 2, bank_items_grid.maxPerLine * bank_items_grid.cellHeight / 2, -1);
    }

    protected int compare( GoogleSkuInfo a, GoogleSkuInfo b)
    {
        return a.productId.CompareTo(b.productId);
    }

    protected void _on_bank_item_click(GameObject item)
    {   
        show_loading(true);

        // The click arrives on the btn_rsz child, so its parent holds the item component; an item
        // without bank_usual_item is treated as a bonus item.
        item = item.transform.parent.gameObject;

        Debug.Log("bank item clicked");
        bank_usual_item u_item = item.GetComponent<bank_usual_item>();
        if (u_item != null)
        {
            main.instance.bank_controller.purchase(_on_product_purchase_request_done, u_item.product.google_sku_info.productId);
        }
        else
        {
            bank_bonus_item b_item = item.GetComponent<bank_bonus_item>();
            main.instance.bank_controller.purchase(_on_product_purchase_request_done, b_item.product.google_sku_info.productId);
        }
    }

    protected void _on_product_purchase_request_done(bank_manager.product_purchase_results purchase_result, string product_identifier)
    {
        switch (purchase_result)
        {
            case bank_manager.product_purchase_results.success:
                _on_purchase_succseful(product_identifier);
                break;
            case bank_manager.product_purchase_results.canceled:
                _on_purchase_cancel(null);
                break;
            // A failed purchase consumes the product and, if that succeeds, purchases it again;
            // any other consume result ends in the failure alert.
            case bank_manager.product_purchase_results.failed:
                main.instance.bank_controller.consume(product_identifier, _on_product_consume_request_done);
                break;
        }
    }

    protected void _on_product_consume_request_done(bank_manager.product_purchase_results purchase_result, string product_identifier)
    {
        switch (purchase_result)
        {
            case bank_manager.product_purchase_results.success:
                main.instance.bank_controller.purchase(_on_product_purchase_request_done, product_identifier);
                break;

            default:
                _on_purchase_fail(null);
                break;
        }
    }

    protected void _on_purchase_fail(string obj)
    {
        hide_loading();
        _show_cant_purchase_alert("bank_screen.cant_make_payment_error");
        Debug.Log("purchase failed. message: " + obj);
    }
    protected void _on_purchase_cancel( string cancel_message )
    {
        hide_loading();
    }

    protected void _on_purchase_succseful(string product_identifier)
    {
        // The consume result is not waited for, so the credit below does not depend on it.
        main.instance.bank_controller.consume(product_identifier, null);
        
        hide_loading();

        Dictionary<string, string> purchase_event_params = new Dictionary<string, string>();
        purchase_event_params.Add("Product reference name", product_identifier);

        // First throws if the id is not in bank_products.
        bank_product_struct _product = main.instance.bank_products.First<bank_product_struct>(a => a.product_id == product_identifier);

        player_stats stats = main.instance.stats;
        // Credits base plus bonus crystals, e.g. 100 base and 20 bonus add 120, and the stats are
        // saved at once.
        stats.RealMoney += _product.bonus_crystal_value + _product.base_crystal_value;
        stats.ResearchMoney += _product.bouns_research_value;
        player_saved_data.save();

        //pfsapi
        main.pfsapi.EventStart(PFEvent.E_BANK, 1,
                               _product.bank_id,
                               0, 0, 0
                               );
    }

    /// <summary>
    /// When the reward is already taken the item shows is_done, is faded to half alpha and gets no
    /// click handler; otherwise its button calls callback. size becomes the icon's local scale.
    /// </summary>
    protected GameObject _append_social_item(string ico_name, bool is_passed, int money_reward, UIEventListener.VoidDelegate callback, Vector3 size)
    {
        GameObject social_item = (GameObject)Instantiate(social_item_prefab);
        social_item.transform.parent = bank_items_grid.transform;
        social_item.transform.localScale = Vector3.one;

        UISprite spr_ico = social_item.transform.Find("ico").GetComponent<UISprite>();
        spr_ico.spriteName = ico_name;
        spr_ico.transform.localScale = size;

        social_item.transform.Find("reward").GetComponent<UILabel>().text = money_reward.ToString();

        GameObject is_done_label = social_item.transform.Find("is_done").gameObject;

        if (is_passed)
        {
            NGUITools.SetActive(is_done_label, true);
            social_item.change_alpha_recursive(0.5f);
        }
        else
        {
            NGUITools.SetActive(is_done_label, false);
            UIEventListener.Get(social_item.transform.Find("btn_rsz").gameObject).onClick += callback;
        }

        return social_item;
    }

    protected void _on_facebook_item_click(GameObject item)
    {
        // Stops a second reward even if the handler is still attached.
        if (main.instance.stats.IsAuthorizedInFbNew)
        {
            Debug.Log("<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< is_authorized_in_fb_new");
            return;
        }

        show_loading(true);
        
        Debug.Log("<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< bank_ui::_on_facebook_item_click");

        // LogIn runs only through the connection check; hide_loading is passed as the second login
        // callback.
        NetworkChecker.CheckConnection(LogIn, null);
    }

    private void LogIn()
    {
        main.facebook.LogIn(OnGetMeDone, hide_loading);
    }

    private void OnGetMeDone(Newtonsoft.Json.Linq.JToken meToken)
    {
        Debug.Log("LOGIN getMeDone");

        hide_loading();
        
        if (meToken != null)
        {
            Debug.Log("LOGIN getMeDone token!=null");
            try
            {
                // First throws when no matching virality entry exists; the catch then logs it and
                // skips the post, the reward and the done state.
                base_virality_struct virality = main.instance.virality.First<base_virality_struct>(a => a.virality_platform == base_virality_struct.virality_platforms.facebook
                    && a.virality_target == base_virality_struct.virality_targets.authorization && a.target_id == 0);
              
                Debug.Log("post id: " + virality.target_id + ",message: " + virality.message + ", link: " + virality.link + ", link name: " +
                        virality.link_name + ", link_to_image: " + virality.link_to_image);

                Newtonsoft.Json.Linq.JObject feedParams = new Newtonsoft.Json.Linq.JObject();
                feedParams.Add("og:title", "Dead Defence");
                feedParams.Add("og:image", virality.link_to_image);
                feedParams.Add("og:description", virality.message);
                feedParams.Add("og:url", virality.link);
                main.facebook.WallPost("game", "me/deaddefence:join", feedParams.ToString());

                // The flag is set and saved with the reward, so later clicks and rebuilt screens
                // do not pay again.
                main.instance.stats.IsAuthorizedInFbNew = true;
                main.instance.stats.RealMoney += main.instance.facebook_login_crystals_reward;
                player_saved_data.save();

                NGUITools.SetActive(_facebook_item.transform.Find("is_done").gameObject, true);
                // Showing is_done, removing the handler and fading match what _append_social_item
                // does for an already claimed item.
                UIEventListener.Get(_facebook_item.transform.Find("btn_rsz").gameObject).onClick -= _on_facebook_item_click;
                _facebook_item.change_alpha_recursive(0.5f);
            }
            catch(Exception e)
            {
                Debug.Log(e);
            }
        }
        else
        {
            Debug.Log("LOGIN getMeDone token==null");
        }
    }

    protected void _on_real_money_changed(int new_value)
    {
        Debug.Log("on real money changed: " + new_value);
        real_currency_label.text = new_value.ToString();
    }

    protected void _on_research_money_changed(int new_value)
    {
        Debug.Log("on research money changed: " + new_value);
        research_currency_label.text = new_value.ToString();
    }

    public override void OnDestroy()
    {
        Debug.Log("bank ui destroy");

        main.instance.stats.on_real_money_changed -= _on_real_money_changed;
        main.instance.stats.on_research_money_changed -= _on_research_money_changed;
    }

    protected GameObject _generate_bank_item(bank_product_struct product)
    {
        GameObject bank_item;

        // Any nonzero bonus crystals or bonus research picks the bonus layout; otherwise the plain
        // one.
        if (product.bouns_research_value != 0 || product.bonus_crystal_value != 0)
        {
            bank_item = (GameObject)Instantiate(bank_bonus_item_prefab);
            bank_item.GetComponent<bank_bonus_item>().load(product);
        }
        else
        {
            bank_item = (GameObject)Instantiate(bank_usual_item_prefab);
            bank_item.GetComponent<bank_usual_item>().load(product);
        }

        bank_item.transform.parent = bank_items_grid.transform;
        bank_item.transform.localScale = Vector3.one;

        return bank_item;
    }

    protected void _show_cant_purchase_alert(string localization_key)
    {
        // Text, title and button label are localization keys; closing the alert with any result
        // returns to the menu.
        show_confirm(_on_confirm_window_closed,
                     localization_key,
                    "bank_screen.error_title",
                    "confirm_window.ok_btn",
                    string.Empty, true);
    }
    protected void _on_confirm_window_closed(confirm_window.confim_results result)
    {
        main.instance.screen = main.Screens.menu;
    }

    protected void _on_back_btn_click(GameObject btn)
    {
        main.instance.screen = main.Screens.menu;
    }
}
