/*
 * Fills one bank offer that carries a bonus with its store price, base crystals, bonus crystals
 * and bonus research, and keeps the product so the bank screen can start its purchase on click.
 */
using UnityEngine;

public class bank_bonus_item : MonoBehaviour
{
    public UILabel real_money_label;
    public UILabel base_crystal_label;
    public UILabel additional_crystal_label;
    public UILabel bonus_research_label;
    protected bank_product_struct _product;

    public void load(bank_product_struct product)
    {
        real_money_label.text = product.google_sku_info.price;

        // Price strings longer than six characters get a fixed label scale of 30.
        if (product.google_sku_info.price.Length > 6)
        {
            real_money_label.transform.localScale = new Vector3(30, 30, 0 );
        }

        base_crystal_label.text = product.base_crystal_value.ToString();
        // A char plus a string concatenates, so a bonus of 50 shows as +50.
        additional_crystal_label.text = '+' + product.bonus_crystal_value.ToString();
        bonus_research_label.text = product.bouns_research_value.ToString();

        _product = product;
    }

    public bank_product_struct product { get { return _product; } }
}
