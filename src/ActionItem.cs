/*
 * Small holders that pair a callback with what it acts on: a creature's sprite and role, a power,
 * a derps action, a game-menu action or a potion type. Because of this, a single ActionItem
 * collection can carry mixed entries. Each subclass sets the inherited Callback in its
 * constructor.
 */
using System;

public class ActionItem
{
    public Action Callback;

    public ActionItem()
    {
    }
}

public class CreatureActionItem : ActionItem
{
    public string SpriteName;
    public CREATURE_ROLE Role;

    public CreatureActionItem(Action callback, string spriteName, CREATURE_ROLE role)
    {
        Callback = callback;
        SpriteName = spriteName;
        Role = role;
    }
}

public class PowerActionItem : ActionItem
{
    /// <summary>
    /// This field is not set by the constructor, so it stays 0 unless assigned.
    /// </summary>
    public int ActionEnergyCost;
    public Power Power;

    public PowerActionItem(Action callback, Power power)
    {
        Callback = callback;
        Power = power;
    }
}

public class DerpsActionItem : ActionItem
{
    public DERPS_ACTION DerpsAction;

    public DerpsActionItem(Action callback, DERPS_ACTION derpsAction)
    {
        Callback = callback;
        DerpsAction = derpsAction;
    }
}

public class GameMenuActionItem : ActionItem
{
    public GAME_MENU_ACTION GameMenuAction;

    public GameMenuActionItem(Action callback, GAME_MENU_ACTION gameMenuAction)
    {
        Callback = callback;
        GameMenuAction = gameMenuAction;
    }
}

public class PotionsActionItem : ActionItem
{
    public POTION_TYPE PotionType;

    public PotionsActionItem(Action callback, POTION_TYPE potionType)
    {
        Callback = callback;
        PotionType = potionType;
    }
}
