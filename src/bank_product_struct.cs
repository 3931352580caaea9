/*
 * Bank offer data that pairs store product ids with crystal and research rewards. The Google store
 * details are attached later through load_from, which requires the matching product id.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class bank_product_struct
{
    public string apple_product_id;

    private GoogleSkuInfo _google_sku_info;

    public GoogleSkuInfo google_sku_info
    {
        get { return _google_sku_info; }
    }

    public void load_from(GoogleSkuInfo product)
    {
        // Rejects a product whose id differs from google_product_id and leaves the stored details
        // unchanged.
        if (google_product_id != product.productId) {
            throw new ArgumentException("Google product id don't match product id! Check id before calling load_from()");
        }
        _google_sku_info = product;
    }

    public string google_product_id;

    public int base_crystal_value;

    public int bonus_crystal_value;
    public int bouns_research_value;
    public int bank_id;

    public bool is_avaible = true;

    /// <summary>
    /// Resolves to the Google id.
    /// </summary>
    public string product_id
    {
        get
        {
            return google_product_id;
        }

    }
}
