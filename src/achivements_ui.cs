/*
 * Lists the achievements of the category held in the static field category, which is set before
 * this screen opens, using the earned prefab or a faded not-earned prefab for each. Start builds
 * the items before sizing the scroll container, because the sizing reads the child count. When the
 * loader's open animation finishes, a player not yet signed in to the social platform is asked to
 * sign in, and on success pending achievement progress is reported. OnDestroy removes that handler
 * from the loader.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class achivements_ui : base_ui
{
    public static string category;
    
    public UIAtlas icos_atlas;
    public GameObject items_container;
    public GameObject back_btn;

    public GameObject earned_achiev_item;
    public GameObject not_earned_achiev_item;
    
    protected UIGrid _items_grid = null;

    public override void Start()
    {
        base.Start();

        UIEventListener.Get(back_btn).onClick += _on_back_btn_click;

        _items_grid = items_container.GetComponent<UIGrid>();

        _load_achieves();

        _adjust_items_container();
        
        main.instance.loader.OnOpenAnimationDone += _on_loader_animation_done;
    }
    
    /// <summary>
    /// Nothing happens when the local user is already authenticated; the loading indicator covers
    /// only the sign-in attempt and is hidden whatever its result.
    /// </summary>
    protected void _on_loader_animation_done()
    {
        ISocialPlatform social = main.instance.current_splat;

        if (!social.localUser.authenticated)
        {
            show_loading(true);
            social.localUser.Authenticate((bool is_success) =>
            {
                hide_loading();

                if (is_success)
                {
                    main.instance.stats.AchievmentProgress.try_report_achievement_progress();
                }
            });
        }
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        // The handler was added to main.instance.loader in Start; removing it stops the loader
        // calling into this object after it is destroyed.
        main.instance.loader.OnOpenAnimationDone -= _on_loader_animation_done;
    }
    protected void _adjust_items_container()
    {
        UIRoot _uiRoot = gameObject.FindInParents<UIRoot>();
		float ui_units_per_pixel = (float) _uiRoot.activeHeight / (float) Screen.height;
        
        items_container.transform.localPosition = new Vector3(0, -_items_grid.cellHeight / 2, 0);
        
        UIPanel panel = items_container.transform.parent.GetComponent<UIPanel>();
        panel.transform.localPosition = new Vector3(0, _uiRoot.activeHeight / 2, 0);
        
        // The clip is centred at -activeHeight/2 in the panel's space while the panel sits at
        // +activeHeight/2, so the clip covers the full screen height, with the width converted
        // from pixels to UI units.
        panel.clipRange = new Vector4(0, -_uiRoot.activeHeight / 2, Screen.width * ui_units_per_pixel, _uiRoot.activeHeight);
        BoxCollider collider = items_container.GetComponent<BoxCollider>();
        float items_height = _items_grid.cellHeight * items_container.transform.childCount;
        collider.size = new Vector3(_items_grid.cellWidth, items_height, 1);
        // e.g. cellHeight 100 and five items give a 500-high collider centred at -200, spanning
        // -450 to 50, so its top edge is half a cell above the first item's centre at 0.
        collider.center = new Vector3(0, (-items_height + _items_grid.cellHeight) / 2, 0);
    }
    
    protected void _load_achieves()
    {
        if (main.instance.achievments.Length == 0)
        {
            // An empty list throws; a category that matches no entries just leaves the grid empty.
            throw new System.ArgumentException("No achives founded!");
        }
        
        GameObject new_item;
        
        foreach (achievement_struct achiev in main.instance.achievments)
        {
            if (achiev.category.ToString() != category)
            {
                continue;
            }
            
            if (main.instance.stats.AchievmentProgress.is_completed_achievement(achiev.gamecenter_id))
            {   
                new_item = (GameObject)Instantiate(earned_achiev_item);
            }
            else
            {
                new_item = (GameObject)Instantiate(not_earned_achiev_item);
                // Not-earned items are faded to 0.4 alpha across all their children.
                new_item.change_alpha_recursive(0.4f);
            }
            
            new_item.transform.parent = items_container.transform;
            new_item.transform.localPosition = new Vector3(new_item.transform.localPosition.x, new_item.transform.localPosition.y, 0);
            new_item.transform.localScale = Vector3.one;
            
            new_item.transform.Find("desc").gameObject.GetComponent<UILabel>().text = achiev.description;
            new_item.transform.Find("title").gameObject.GetComponent<UILabel>().text = achiev.title;
            new_item.transform.Find("ico_place").gameObject.GetComponent<UISprite>().atlas = icos_atlas;
            new_item.transform.Find("ico_place").gameObject.GetComponent<UISprite>().spriteName = achiev.ico_name;
            new_item.transform.Find("real_money").gameObject.transform.Find("Label").GetComponent<UILabel>().text = achiev.crystal_reward.ToString();
        }
        
        // The grid lays the new items out on its next update instead of here.
        items_container.GetComponent<UIGrid>().repositionNow = true;
    }
	
	protected void _on_back_btn_click(GameObject btn)
	{
        main.instance.screen = main.Screens.menu;
	}

	public override void Update()
	{
		base.Update();	
	}
}
