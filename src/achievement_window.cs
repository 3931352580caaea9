/*
 * Builds a summary window of achievement progress: one overall bar and one bar for each of the
 * challenge, story and battle categories, each cloned from the progressBar prefab and filled with
 * completed over total. The counts come from one pass over main.instance.achievments, checking
 * each entry against the player's completion record. A category button stores its category in the
 * static achivements_ui.category before switching to the achievements screen, which filters its
 * list by that value. Both the close and the category handlers undo the layer lock taken at the
 * end of Start and destroy the window.
 */
using UnityEngine;

public class achievement_window : MonoBehaviour
{
    public GameObject progressBar;
    
    void Start() 
    {
        UIEventListener.Get(transform.Find("challenge_btn").gameObject).onClick += OnAchieveCategoryBtnClick;
        UIEventListener.Get(transform.Find("story_btn").gameObject).onClick += OnAchieveCategoryBtnClick;
        UIEventListener.Get(transform.Find("battle_btn").gameObject).onClick += OnAchieveCategoryBtnClick;
        
        UIEventListener.Get(transform.Find("close_btn").gameObject).onClick += OnAchievementClose;
        transform.localScale = Vector3.one;
        transform.localPosition = new Vector3(0, 80, -25);
        
        
        // Each bar is parented with its scale reset to one before ResizeBar, because ResizeBar
        // multiplies the child scales and places the bar in this window's local space.
        GameObject all = (GameObject)Instantiate(progressBar);
        UISlider all_slider = all.GetComponent<UISlider>();
        all.transform.parent = transform;
        all.transform.localScale = Vector3.one;
        ResizeBar(all, 10, -20, -8);
        
        GameObject g_challenge = (GameObject)Instantiate(progressBar);
        UISlider g_challenge_slider = g_challenge.GetComponent<UISlider>();
        g_challenge.transform.parent = transform;
        g_challenge.transform.localScale = Vector3.one;
        // The three category bars share scale 2.7 and y -255 and differ only in x, so they sit
        // side by side; the overall bar uses scale 10.
        ResizeBar(g_challenge, 2.7f, -221, -255);
        
        GameObject g_story = (GameObject)Instantiate(progressBar);
        UISlider g_story_slider = g_story.GetComponent<UISlider>();
        g_story.transform.parent = transform;
        g_story.transform.localScale = Vector3.one;
        ResizeBar(g_story, 2.7f, -7, -255);
        
        GameObject g_battle = (GameObject)Instantiate(progressBar);
        UISlider g_battle_slider = g_battle.GetComponent<UISlider>();
        g_battle.transform.parent = transform;
        g_battle.transform.localScale = Vector3.one;
        ResizeBar(g_battle, 2.7f, 209, -255);
        
        
        int g_challenge_all = 0, g_all_story = 0, g_all_battle = 0;
        int all_done = 0, g_challenge_done = 0, g_story_done = 0, g_battle_done = 0;
        
        // Entries in none of the three categories still count in the overall total, which uses
        // achievments.Length, but never in any done count.
        foreach (achievement_struct achiev in main.instance.achievments)
        {
            if (achiev.category.ToString() == "challenge")
            {
                g_challenge_all++;
                if (main.instance.stats.AchievmentProgress.is_completed_achievement(achiev.gamecenter_id))
                {
                    all_done++;
                    g_challenge_done++;
                }
            }
            else if (achiev.category.ToString() == "story")
            {
                g_all_story++;
                if (main.instance.stats.AchievmentProgress.is_completed_achievement(achiev.gamecenter_id))
                {
                    all_done++;
                    g_story_done++;
                }
            }
            else if (achiev.category.ToString() == "battle")
            {
                g_all_battle++;
                if (main.instance.stats.AchievmentProgress.is_completed_achievement(achiev.gamecenter_id))
                {
                    all_done++;
                    g_battle_done++;
                }
            }
        }
        
        all_slider.sliderValue = (float)all_done / (float)(main.instance.achievments.Length);
        all.transform.Find("label").GetComponent<UILabel>().text = all_done.ToString() + "/" + main.instance.achievments.Length.ToString();
        
        // A category with no achievements makes this 0f/0f, which is NaN, while its label reads
        // 0/0.
        g_challenge_slider.sliderValue = (float)g_challenge_done / (float)g_challenge_all;
        g_challenge.transform.Find("label").GetComponent<UILabel>().text = g_challenge_done.ToString() + "/" + g_challenge_all.ToString();

        
        g_story_slider.sliderValue = (float)g_story_done / (float)(g_all_story);
        g_story.transform.Find("label").GetComponent<UILabel>().text = g_story_done.ToString() + "/" + g_all_story.ToString();
        

        g_battle_slider.sliderValue = (float)g_battle_done / (float)g_all_battle;
        g_battle.transform.Find("label").GetComponent<UILabel>().text = g_battle_done.ToString() + "/" + g_all_battle.ToString();
        // Input is locked to the UIWindows layer; both close paths switch the lock back to GUI.
        main.ui.lock_for_layer("UIWindows");
    }
    
    /// <summary>
    /// ForceUpdate runs first so fullSize is current before it is read. Background width is
    /// multiplied by scale and its height doubled, then foreground takes the new background width
    /// minus 4, so the background line must come first. The bar is moved left by half its scaled
    /// width and then by dx; e.g. fullSize.x 100 at scale 2.7 is 270 wide, so dx -221 gives x -356,
    /// and the label goes to x 145 in the bar's space.
    /// </summary>
    void ResizeBar(GameObject target, float scale, int dx, int dy)
    {
        UISlider slider = target.GetComponent<UISlider>();
        
        slider.ForceUpdate();
        Transform background = target.transform.Find("Background");
        Transform foreground = target.transform.Find("Foreground");
        
        background.localScale = new Vector3(background.localScale.x * scale, background.localScale.y * 2, 1);
        foreground.localScale = new Vector3(background.localScale.x - 4, foreground.localScale.y * 3, 1);
        target.transform.localPosition = new Vector3(-(slider.fullSize.x * scale)/2 + dx, dy, -12);
        target.transform.Find("label").localPosition = new Vector3(slider.fullSize.x * scale/2 + 10, 0, -15);
    }
    
    void OnAchievementClose(GameObject btn)
    {
        main.ui.hide_overlay();
        main.ui.lock_for_layer("GUI");
        // The button was found by name as a direct child of this window, so its parent is the
        // window itself.
        Destroy(btn.transform.parent.gameObject);
    }

    void OnAchieveCategoryBtnClick(GameObject btn)
    {
        // Any other button name keeps whatever category was stored before.
        if (btn.name == "challenge_btn")
        {
            achivements_ui.category = "challenge";
        }
        else if (btn.name == "story_btn")
        {
            achivements_ui.category = "story";
        }
        else if (btn.name == "battle_btn")
        {
            achivements_ui.category = "battle";
        }
        
        main.instance.screen = main.Screens.achieve;
        main.ui.hide_overlay();
        main.ui.lock_for_layer("GUI");
        Destroy(btn.transform.parent.gameObject);
    }

}
