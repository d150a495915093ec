/// <summary>
/// Lists every sound effect name the game can request, grouped loosely by source: tools and
/// workstations, doors, drops and pickups, notifications, UI, combat hits, agent voices, animals,
/// projectiles, recipes and story stingers. Values come from declaration order, starting at zero
/// with Undefined, so an unassigned field reads as Undefined. Inserting a member anywhere but the
/// end shifts the value of every member after it.
/// </summary>
public enum SFXName {
        Undefined,
        AnvilHit,
        Bashing,
        Bloomery_Loop,
        Bloomery_Start,
        BuildingBlueprint_Digging,
        BuildingBlueprint_Hammering,
        CampfireLoop,
        Candle_Loop,
        Candle_Switch,
        CartMoving,
        ChurningButter,
        Cloth_Move,
        Cooking_Cauldron,
        Cooking_Workstation,
        Crop_Flail,
        Crop_Harvest,
        Crop_Plant,
        Crop_Scythe,
        DiggingGround,
        /// <summary>
        /// Close and Open sets cover the same five door kinds, Steel, SteelGate, Storage, Wood and
        /// WoodenGate, in the same order.
        /// </summary>
        DoorClose_Steel,
        DoorClose_SteelGate,
        DoorClose_Storage,
        DoorClose_Wood,
        DoorClose_WoodenGate,
        DoorOpen_Steel,
        DoorOpen_SteelGate,
        DoorOpen_Storage,
        DoorOpen_Wood,
        DoorOpen_WoodenGate,
        /// <summary>
        /// Drop_ has eight variants while Pickup_ below has six; Drop_Stone and Drop_Wood have no
        /// pickup counterpart.
        /// </summary>
        Drop_Coin,
        Drop_Drink,
        Drop_Equipment,
        Drop_Food,
        Drop_General,
        Drop_Material,
        Drop_Stone,
        Drop_Wood,
        Eating,
        Drinking,
        FeederRefill,
        FishingNet_Collect,
        GrindingStoneLoop,
        LoomSwitch,
        MakeSausage,
        Mining,
        MountainCollapse,
        /// <summary>
        /// The thirteen Notify_ members run contiguously from Notify_Announcement to
        /// Notify_GameOver.
        /// </summary>
        Notify_Announcement,
        Notify_Death,
        Notify_Error,
        Notify_GoalComplete,
        Notify_TenureCancelled,
        Notify_TenureConfirmed,
        Notify_Victory,
        Notify_Message,
        Notify_SeriousMessage,
        Notify_KingSuccess,
        Notify_KingNeutral,
        Notify_KingFailure,
        Notify_GameOver,
        OilLampLoop,
        OvenBaking,
        Pickup_Coin,
        Pickup_Drink,
        Pickup_Equipment,
        Pickup_Food,
        Pickup_General,
        Pickup_Material,
        PourGrains,
        ProcessingCarcass,
        RemoveStructureStone,
        RemoveStructureStraw,
        RemoveStructureWood,
        Ropewalk_Throw,
        Ropewalk_Work,
        SawingWood,
        ScrapingLeather,
        SpinningWheelLoop,
        Stone_Impact,
        Stone_Masoning,
        StretchLeather_Off,
        StretchLeather_On,
        StructureBuilt_Stone,
        StructureBuilt_Wood,
        StructureBuilt_Straw,
        SwordCooling,
        TanningLogPutOff,
        TanningLogPutOn,
        Thunder,
        Tree_Cut,
        Tree_Fall,
        UI_BlueprintCancel,
        UI_BlueprintPlace,
        UI_BookClose,
        UI_BookOpen,
        UI_ButtonClick,
        /// <summary>
        /// UI_Clock0 to UI_Clock3 are contiguous here, but UI_Clock4 sits at the very end of the
        /// enum, so the five clock values are not consecutive integers.
        /// </summary>
        UI_Clock0,
        UI_Clock1,
        UI_Clock2,
        UI_Clock3,
        UI_PageFlip,
        UI_Scribble,
        UI_ScrollClose,
        UI_ScrollOpen,
        UI_ScrollSmall,
        Water_Flow,
        Water_Pour,
        Water_SplashIn,
        Water_SplashOut,
        WindmillLoop,
        Wood_Impact,
        WorkstationClothing,
        WorkstationCrafting,
        EquipmentLost,
        EquipEquipment,

        /*AgentHit Enums
         */
        AgentHit_Punch,
        AgentHit_Smash,
        AgentHit_Slice,
        AgentHit_Projectile,
        AgentAttack_Missed,
        
        /*AgentVoices Enums
         */

        DamageDeflected_Skin,
        DamageDeflected_Leather,
        DamageDeflected_Armor,
        DamageDeflected_Structure,
        ProjectileMissed,
        /// <summary>
        /// Male and female voices use the same five suffixes in the same order, so each male member
        /// is exactly five values below its female counterpart.
        /// </summary>
        MaleAgent_OnHit,
        MaleAgent_OnAttack,
        MaleAgent_OnAttackDeflected,
        MaleAgent_DeathFight,
        MaleAgent_DeathOther,
        FemaleAgent_OnHit,
        FemaleAgent_OnAttack,
        FemaleAgent_OnAttackDeflected,
        FemaleAgent_DeathFight,
        FemaleAgent_DeathOther,

        /*Animal Enums
         */
        Bear_Death,
        Bear_Random,
        Bear_OnHit,
        Bear_OnAttack,

        Boar_Death,
        Boar_Random,
        Boar_OnHit,
        Boar_OnAttack,

        Cow_Milking,
        Cow_Death,
        Cow_Random,
        Cow_OnHit,
        Cow_OnAttack,

        Chicken_Cockerel,
        Chicken_Death,
        Chicken_Random,
        Chicken_OnHit,
        Chicken_OnAttack,

        Deer_Death,
        Deer_Random,
        Deer_OnHit,
        Deer_OnAttack,

        Horse_Death,
        Horse_Random,
        Horse_OnHit,
        Horse_OnAttack,

        Pig_Death,
        Pig_Random,
        Pig_OnHit,
        Pig_OnAttack,

        Sheep_Death,
        Sheep_Random,
        Sheep_Sheering,
        Sheep_OnHit,
        Sheep_OnAttack,

        Wolf_Death,
        Wolf_Random,
        Wolf_OnHit,
        Wolf_OnAttack,
        Wolf_TacticalHuntBegins,

        Dog_Death,
        Dog_Random,
        Dog_OnHit,
        Dog_OnAttack,

        Cat_Death,
        Cat_Random,
        Cat_OnHit,
        Cat_OnAttack,

        AnimalEat_Corpse,
        AnimalEat_Squishy,
        AnimalEat_Straw,

        /*Projectile Enums
         */
        ProjectileShot,
        Trap_Reload,
        Trap_Triggered,

        /*Recipe Enums
         */
        PaperMashing,
        GrapeMashing,

        /*Story Enums
         */
        MurderStinger,
        TheftStinger,
        CameraShot,

        /// <summary>
        /// Rabbit sounds come after the story stingers rather than with the other animal blocks.
        /// </summary>
        Rabbit_Death,
        Rabbit_Random,
        Rabbit_OnHit,
        Rabbit_OnAttack,

        ChurchBell,
        UI_Clock4

}
