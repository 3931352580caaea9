/// <summary>
/// Holds one battle's outcome, which level.process_level_end fills and stores on
/// main.instance.last_battle_result_data before switching to the battle result screen.
/// </summary>
public class battle_result_data
{
    public bool is_win;
    public int money_saved;
    public int money_total;
    public int hp_left;
    public int hp_total;
    public int stars_earned;
    public int currency_earned;
    public int result_in_procents;
    public int real_money_reward;
    public sub_mission_struct submis_struct;
}
