/*
 * Fills one plain bank offer with its store price and crystal amount, and keeps the product so a
 * click on it can start that product's purchase.
 */
using UnityEngine;

public class bank_usual_item : MonoBehaviour
{
    public UILabel real_money_label;
    public UILabel crystal_value_label;
    protected bank_product_struct _product;

    public void load(bank_product_struct product)
    {
        real_money_label.text = product.google_sku_info.price;

        // Price strings longer than six characters get a fixed label scale of 30.
        if (product.google_sku_info.price.Length > 6)
        {
            real_money_label.transform.localScale = new Vector3(30, 30, 0);
        }
        
        crystal_value_label.text = product.base_crystal_value.ToString();

        _product = product;
    }

    public bank_product_struct product { get { return _product; } }
}
