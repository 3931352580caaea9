/*
 * Drives an in-app store window. Opening it locks UI input to the UIWindows layer, fetches store
 * data once for the first four configured bank products, and builds one list item per returned
 * product; clicking an item sends a purchase request. A successful purchase is consumed, credited
 * to the player's stats and saved. Any failed fetch or purchase shows an error confirm, and
 * dismissing it closes the window. The close callback given to show runs at most once per opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class bank_window : MonoBehaviour
{
  public GameObject close_btn;
  public GameObject bank_usual_item_prefab;
  public GameObject bank_bonus_item_prefab;
  public UIGrid items_container;
  /// <summary>
  /// Set by show, then called and cleared by close, so a second close without a new show calls
  /// nothing.
  /// </summary>
  protected Action _close_callback;
  /// <summary>
  /// True only after a successful product fetch. The items built then stay in the grid, so later
  /// openings only show the overlay and neither fetch nor build again.
  /// </summary>
  protected bool _is_loaded;

  private void Awake() {
  	UIEventListener.Get(this.close_btn).onClick += this._on_close_btn_click;
  }

  protected void _on_close_btn_click(GameObject btn) {
    this.close();
  }

  public void show(Action close_callback) {
    // While the window is open, input reaches only the UIWindows layer; close switches it back to
    // GUI.
    main.ui.lock_for_layer("UIWindows");

    NGUITools.SetActive(this.gameObject, true);
    this._close_callback = close_callback;

    if (this._is_loaded) {
      main.ui.show_overlay();
    } else {
      main.ui.show_loading();
      // Requests only the product_id values of the first four bank_products entries. The answer
      // arrives in _on_product_request_done, which hides the loader again.
      main.instance.bank_controller.get_products(_on_product_request_done, main.instance.bank_products.Take(4).Select(a => a.product_id).ToArray());
		}
  }

// PRODUCT REQUEST
  protected void _on_product_request_done(bank_manager.product_retrieve_results result, List<GoogleSkuInfo> products) {
    Debug.Log("products request done in: " + this.name + "result: " + result + " list length; " + products.Count);

    main.ui.hide_loading();

    switch (result) {
    case bank_manager.product_retrieve_results.success:
      this._is_loaded = true;
      main.ui.show_overlay();
      this._load_bank(products);
      break;

    default:
		  // Leaving _is_loaded false makes the next show request the products again.
		  this._is_loaded = false;
		  this._show_cant_purchase_alert("bank_screen.cant_make_payment_error");
      break;
    }
  }

  /// <summary>
  /// Matches each returned product to its configured entry by id and fills that entry from the
  /// store data. First throws if no entry matches. Each item's btn_rsz child is wired to the click
  /// handler.
  /// </summary>
  protected void _load_bank(List<GoogleSkuInfo> products) {
    foreach (GoogleSkuInfo product in products) {
      bank_product_struct bank_product = main.instance.bank_products.First(a => a.product_id == product.productId);
      bank_product.load_from(product);

      GameObject bank_item = this._generate_bank_item(bank_product);
      UIEventListener.Get(bank_item.transform.Find("btn_rsz").gameObject).onClick += this._on_bank_item_click;
    }

    this.items_container.Reposition();

    // Moves the grid up by one and a half cells, sized for four rows: a cellHeight of 100 gives y
    // = 200 - 50 = 150. A z of -1 keeps the grid in front.
    this.items_container.transform.localPosition = new Vector3(0, ((this.items_container.cellHeight * 4) / 2) - (this.items_container.cellHeight / 2), -1);
    this.items_container.transform.parent.localScale = Vector3.one;
  }

  protected GameObject _generate_bank_item(bank_product_struct product) {
    GameObject bank_item;

    // A nonzero bouns_research_value or bonus_crystal_value picks the bonus prefab; otherwise the
    // usual prefab is used.
    if (product.bouns_research_value != 0 || product.bonus_crystal_value != 0) {
      bank_item = (GameObject)GameObject.Instantiate(this.bank_bonus_item_prefab);

      bank_item.GetComponent<bank_bonus_item>().load(product);
    } else {
      bank_item = (GameObject)GameObject.Instantiate(this.bank_usual_item_prefab);

      bank_item.GetComponent<bank_usual_item>().load(product);
    }

    // The item must sit on UIWindows so it receives clicks while input is locked to that layer.
    NGUITools.SetLayer(bank_item, LayerMask.NameToLayer("UIWindows"));
    bank_item.transform.parent = this.items_container.transform;
    bank_item.transform.localScale = Vector3.one;
    bank_item.transform.localPosition = new Vector3(0, 0, -2);

    return bank_item;
  }

  protected void _show_cant_purchase_alert(string localization_key) {
    main.ui.show_confirm(this._on_confirm_window_closed,
                         localization_key, "bank_screen.error_title", "confirm_window.ok_btn", string.Empty, true);
  }

  /// <summary>
  /// Every confirm result, OK included, closes the whole window.
  /// </summary>
  protected void _on_confirm_window_closed(confirm_window.confim_results result) {
    main.ui.hide_overlay();
    this.close();
  }

// CLICK ON ITEM
  protected void _on_bank_item_click(GameObject item) {
    main.ui.show_loading();
    // The click comes from the btn_rsz child, so its parent is the item root that carries the item
    // component.
    item = item.transform.parent.gameObject;

    Debug.Log("bank item clicked");

		bank_usual_item usual_item = item.GetComponent<bank_usual_item>();
		if (usual_item != null) {
			main.instance.bank_controller.purchase(this._on_product_purchase_request_done, usual_item.product.google_sku_info.productId);
		} else {
			bank_bonus_item bonus_item = item.GetComponent<bank_bonus_item>();
			main.instance.bank_controller.purchase(this._on_product_purchase_request_done, bonus_item.product.google_sku_info.productId);
		}
	}

  protected void _on_product_purchase_request_done(bank_manager.product_purchase_results purchase_result, string product_identifier) {
    main.ui.hide_loading();

    switch (purchase_result) {
    case bank_manager.product_purchase_results.success:
      this._on_purchase_succseful(product_identifier);
      break;

    default:
      this._show_cant_purchase_alert("bank_screen.cant_make_payment_error");
      break;
    }
  }

  protected void _on_purchase_succseful(string product_identifier) {
    // Consumes the purchase with no callback, then credits the matching product. RealMoney gains
    // base plus bonus crystals and ResearchMoney gains bouns_research_value. Stats are saved
    // before the window closes.
    main.instance.bank_controller.consume(product_identifier, null);

    bank_product_struct bank_product = main.instance.bank_products.First(a => a.product_id == product_identifier);

		player_stats stats = main.instance.stats;
		stats.RealMoney += bank_product.bonus_crystal_value + bank_product.base_crystal_value;
		stats.ResearchMoney += bank_product.bouns_research_value;
		player_saved_data.save();
		main.pfsapi.EventStart(PFEvent.E_BANK, 2, bank_product.bank_id, 0, 0, 0);
		this.close();
  }

  public void close() {
    main.ui.lock_for_layer("GUI");

    // The callback is cleared after use, so it fires at most once per show.
    if (this._close_callback != null) {
      this._close_callback();
    }

    this._close_callback = null;

    main.ui.hide_overlay();

    NGUITools.SetActive(this.gameObject, false);
  }
}
