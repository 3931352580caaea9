using UnityEngine;


/// <summary>
/// Базовый класс для зданий, которые не поворачиваются и стоят на месте и стреляют. 
/// </summary>
public abstract class standing_building : building
{
    public override void Start()
    {
        base.Start();
    }
}
