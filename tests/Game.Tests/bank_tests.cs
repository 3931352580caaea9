// The bank screen from the menu: products from the store, a purchase verified by the server, crystals
// granted and saved; its refusals (unpaid, server, offline) and the one-time Facebook login reward.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class bank_tests
{
	/// <summary>
	/// The pack used for the purchases below. Its grant here is 100 crystals and 50 research.
	/// </summary>
	const string SKU_80 = "com.example.exampledefence.crystals_80";

	static bank_ui open_bank()
	{
		host.frames(1);
		host.click(((menu_ui)main.ui).bank_btn);
		host.until_loaded("bank_screen");
		return (bank_ui)main.ui;
	}

	static GameObject item(bank_ui ui, string sku)
	{
		// Finds the grid entry whose usual or bonus item sells this SKU. First throws when no
		// entry matches.
		return ui.bank_items_grid.transform.Cast<Transform>().Select(t => t.gameObject).First(go =>
			(go.GetComponent<bank_usual_item>()?.product ?? go.GetComponent<bank_bonus_item>()?.product)?.product_id == sku);
	}

	static void buy(bank_ui ui, string sku)
	{
		host.click(item(ui, sku).transform.Find("btn_rsz").gameObject);
		// The five frames cover the store's answer and the server's verification before the
		// balances are read.
		host.frames(5);
	}

	static confirm_window alert()
	{
		// Returns null when no confirm window is open.
		return Object.FindObjectOfType(typeof(confirm_window)) as confirm_window;
	}

	[Fact]
	public void a_paid_purchase_approved_by_the_server_grants_and_saves()
	{
		main game_main = host.start();
		// Gives each product a price of "$" plus its bank_id, so each price label can be checked
		// against its own product.
		GoogleIAB.prices = game_main.bank_products.ToDictionary(p => p.product_id, p => "$" + p.bank_id);
		bank_ui ui = open_bank();
		foreach (bank_product_struct product in game_main.bank_products)
		{
			GameObject go = item(ui, product.product_id);
			// Only products with a bonus in crystals or research are expected to use the bonus
			// item.
			bool bonus = product.bonus_crystal_value != 0 || product.bouns_research_value != 0;
			Assert.Equal(bonus, go.GetComponent<bank_bonus_item>() != null);
			Assert.Equal("$" + product.bank_id, go.transform.Find("price").GetComponent<UILabel>().text);
			Assert.Equal(product.base_crystal_value.ToString(), go.transform.Find("crystals").GetComponent<UILabel>().text);
		}
		// One entry more than the products; the extra one is the social item clicked in the
		// Facebook test.
		Assert.Equal(game_main.bank_products.Length + 1, ui.bank_items_grid.transform.childCount);

		GoogleIAB.paid = true;
		GameServer.Install();
		GameServer.billingAnswer = "OK";
		int crystals = game_main.stats.RealMoney, research = game_main.stats.ResearchMoney;
		buy(ui, SKU_80);
		Assert.Equal(crystals + 100, game_main.stats.RealMoney);
		Assert.Equal(research + 50, game_main.stats.ResearchMoney);
		Assert.Equal((crystals + 100).ToString(), ui.real_currency_label.text);
		Assert.Equal((research + 50).ToString(), ui.research_currency_label.text);
		int bank_id = game_main.bank_products.First(p => p.product_id == SKU_80).bank_id;
		main.pfsapi.Flush();
		// After a flush, expects an event 2 whose p2 is the pack's bank_id.
		Assert.Contains(GameServer.events.Cast<Dictionary<string, object>>(), e => (long)e["eventID"] == 2 && (long)e["p2"] == bank_id);
		Assert.Empty(EngineHost.exceptions);

		// Consumed: the next press is a new purchase, which the server now refuses.
		GameServer.billingAnswer = "ERROR";
		buy(ui, SKU_80);
		Assert.Equal(crystals + 100, game_main.stats.RealMoney);

		// A restart that keeps saves must show the granted crystals and research again.
		game_main = host.start(keep_saves: true);
		Assert.Equal(crystals + 100, game_main.stats.RealMoney);
		Assert.Equal(research + 50, game_main.stats.ResearchMoney);
	}

	[Fact]
	public void unpaid_or_refused_purchases_grant_nothing_and_the_alert_returns_to_the_menu()
	{
		main game_main = host.start();
		bank_ui ui = open_bank();
		GameServer.Install();
		GoogleIAB.paid = true;
		int crystals = game_main.stats.RealMoney;
		// Paid, but the server never answered OK, so nothing is granted.
		buy(ui, SKU_80);
		Assert.Equal(crystals, game_main.stats.RealMoney);

		// An unpaid purchase is refused by the store. It shows the cant-make-payment alert, and
		// its yes button leads back to the main menu.
		GoogleIAB.paid = false;
		buy(ui, "com.example.exampledefence.crystals_10");
		Assert.Equal(crystals, game_main.stats.RealMoney);
		Assert.Equal(Localization.Localize("bank_screen.cant_make_payment_error"), alert().message.text);
		host.click(alert().yes_label.transform.parent.gameObject);
		host.until_loaded("main_menu");
		Assert.Equal(crystals, game_main.stats.RealMoney);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void offline_the_alert_shows_instead_of_the_list()
	{
		host.start();
		// With the network unreachable, the bank shows no items, only the network alert.
		Application.internetReachability = NetworkReachability.NotReachable;
		bank_ui ui = open_bank();
		host.frames(3);
		Assert.Equal(0, ui.bank_items_grid.transform.childCount);
		Assert.Equal(Localization.Localize("bank_screen.network_problem_error"), alert().message.text);
		host.click(alert().yes_label.transform.parent.gameObject);
		host.until_loaded("main_menu");
	}

	[Fact]
	public void the_facebook_login_reward_is_granted_once()
	{
		main game_main = host.start();
		bank_ui ui = open_bank();
		GameObject fb_btn() => ui.bank_items_grid.transform.Find("social_item(Clone)/btn_rsz").gameObject;
		int crystals = game_main.stats.RealMoney;
		// Before the server is installed, the Facebook item answers with the network alert.
		host.click(fb_btn());
		Assert.Equal(Localization.Localize("bank_screen.network_problem_error"), alert().message.text);
		GameServer.Install();
		// With the server present but Facebook sign-in refused, nothing is paid.
		host.click(fb_btn());
		Assert.Equal(crystals, game_main.stats.RealMoney);
		// The refused sign-in hides the loading at once, not after its auto-hide.
		Assert.False(host.panel(ui).transform.Find("loading(Clone)").gameObject.activeSelf);

		FB.signInAllowed = true;
		host.click(fb_btn());
		Assert.Equal(crystals + game_main.facebook_login_crystals_reward, game_main.stats.RealMoney);
		Assert.True(fb_btn().transform.parent.Find("is_done").gameObject.activeSelf);
		Assert.False(host.panel(ui).transform.Find("loading(Clone)").gameObject.activeSelf);
		// A second login after the reward pays nothing more.
		host.click(fb_btn());
		Assert.Equal(crystals + game_main.facebook_login_crystals_reward, game_main.stats.RealMoney);
		Assert.Empty(EngineHost.exceptions);

		game_main = host.start(keep_saves: true);
		GameServer.Install();
		FB.signInAllowed = true;
		ui = open_bank();
		// After a restart the item is still marked done, and clicking it pays nothing.
		Assert.True(fb_btn().transform.parent.Find("is_done").gameObject.activeSelf);
		host.click(fb_btn());
		Assert.Equal(crystals + game_main.facebook_login_crystals_reward, game_main.stats.RealMoney);
	}
}
