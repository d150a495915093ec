using UnityEngine;

/// <summary>
/// <para>Resource Variants - how to:</para>
/// <para>1. Define Localization key from each resource - costumize (tier 5); ie: Wood_Management</para>
/// <para>2. Define sprite for each resource variant - costumize (tier 5)</para>
/// <para>3. Add effects to sprites, icons in code automatically from parents</para>
/// <para>4. Create resource that will not be stacked</para>
/// <para>5. Make no spawn sprites, etc - not demo ready</para>
/// <para>6. Prefabs will need to be createdSo:  
/// - Tier 1: Place any ResourceName target in the prefab, this is the definition of Tier 1
/// - Tier 2: If you have a tier 1 (always need to have one), you can create a variant from it, to make a tier 2 item. This variant will not have caching of items in hand.
/// - Tier 3: If the variant is has a grantparent, then it will be able to have caching in inventory
/// - Tier 4-5: If you need 2 grandparents, create a resource that does not spawn items, give all prefabs the resource Variant_____Resource, this will be the parent all of the variants and grandparents will stem from
/// - Rethink RegimentResourceSetup
/// </para>
/// </summary>
public enum ResourceName
{
	/// <summary>
	/// The trailing range comments count positions from zero, so BeerBarrel is 0 and WineBarrel is
	/// 6.
	/// </summary>
	BeerBarrel, LovePotion, TransmutedGold, MeadBarrel, Milk, ExoticMixture, WineBarrel, //enum numbers 0-6

	Bow, Clothes, Crossbow, FineClothes, HeavyLeatherArmor, Helmet, GoldenJewelry, LeatherArmor, //enum numbers 7 - 14
	LeatherShield, PlateArmor, Spear, SteelShield, Sword, Warhammer, Acorns, Apples, Barley, Blueberries, //enum numbers 15 - 24
	Bread, Butter, Cabbage, Carrot, Corn, Egg, ExcellentMeal, Fish, Flour, GoodMeal, //enum numbers 25 - 34
	Grain, Grapes, Honey, Hops, Cheese, NormalMeal, Meat, Melon, Mushrooms, Oat,
	Parsnip, Pears, Potato, RiceGrain, Rice, Rye, Sausage, Wheat, Art, Manuscript,
	Brick, BronzeIngot, CopperOre, BronzeStatue, Clay, Coal, Cure, Glass, Money, GoldIngot,
	GoldOre, GoldenStatue, Dandellion, Echinacea, Lavender, Hide, HorseSaddle, Horseshoe, IronOre, Leather,
	LimestoneTile, Limestone, LimestoneBlock, PaperStack, Stone, Sand, Silk, SilverIngot, SilverOre, SilverStatue,
	SteelIngot, SteelPlate, SteelRod, StoneBlock, StoneStatue, StoneTile, Straw, Wood, WoodPlank, WoodRod, Wool,
	Yarn, Tool, Rope, Cape, Robe, Rag, /*Variant_RESOURCE container*/
	/// <summary>
	/// Boot entries are the base production tier from which variants can stem, and also serve as a
	/// gameobject reference.
	/// </summary>
	LeatherShoes, DrawstringBoots, HighBoots, FrontLacedBoots, SteelBoots, //This will be the production tier one - then more variants can stem off this,but this will also work as a gameobject reference
	/// <summary>
	/// Undefined sits in the middle of the list rather than at zero, so a default ResourceName is
	/// BeerBarrel, not Undefined.
	/// </summary>
	Undefined, Firewood, SimpleMeal, GoldCoins, SilverCoins, CopperCoins, //Traded Cookwell/Blacksmith/House produced goods will use crafted enum, not visible in game UI, but will be in DB
	CookingIngredient,
	CookedIngredient,
	HeatedSteelRod,
	HeatedSteelIngot,
	SmithedSteelRod,
	SmithedSteelIngot,
	SmithedSteelPlate,
	CooledSteelRod,
	CooledSteelIngot,
	/// <summary>
	/// The range comments mark groups of ten positions, so BluntBlade is 113 and CookedWater is
	/// 123.
	/// </summary>
	BluntBlade, //113 - 122
	Salve,
	SoakedHide,
	DryHide,
	CleanHide,
	FermentedWort,
	HoneyComb,
	ClayBrick,
	CookedHops,
	CookedMilk,
	CookedWater, //123 - 132
	IronOreBloom,
	CopperOreBloom,
	SilverOreBloom,
	GoldOreBloom,
	Dough,
	WaterCasket,
	Pumpkin,
	BeerPint,
	WineCup,
	MeadGlass, //133 - 142
	GemOre,
	Gem,
	TransmutationPotion,
	PhilosopherStone,
	SilverJewelry,
	BronzeJewelry,
	MeltedBronzeIngot,
	MeltedSilverIngot,
	MeltedGoldIngot,
	PaperMash, //143 - 152
	WetPaper,
	Wax,
	HeatedIronOre,
	NPCCorpse,
	AnimalCorpse,
	ProcessedLovePotionHerbs,
	ProcessedTransmutedGold,
	ProcessedExoticPotionHerbs,
	ProcessedTransmutationPotionHerbs,
	ProcessedCureHerbs, //153 - 162
	CookedLovePotionHerbs,
	HeatedTransmutedGold,
	CookedExoticPotionHerbs,
	CookedTransmutationPotionHerbs,
	CookedCureHerbs,
	CookedHoney,
	SmithedHorseshoe,
	GrapeJuice,
	BronzeRod,
	SilverRod, //163 - 172
	GoldRod,
	MeltedSteelIngot,
	Bandage,
	HolyWater,
	BasicRepairKit,
	AdvancedRepairKit,
	ApplePie,
	PearPie,
	CarrotPie,
	MeatPie,//173 - 182    
	PumpkinPie,
	BlueberryPie,
	CookedHerbs,
	/// <summary>
	/// Herbs is harvested at tier one and picked at tier two.
	/// </summary>
	Herbs, //T1 Harvested, T2 Picked
	Carpet,
	GlassBottle,
	/// <summary>
	/// Values are positional, so a new resource must go after this one; inserting or reordering
	/// above shifts every later number stored in saves and data.
	/// </summary>
	MeltedTransmutedGoldIngot, // 183 - 189. 			        /***** ADD NEW BELOW THIS LINE ************/
}


/* Categories are mostly for damage priorities when determining resource to take out of resource pile during raid
Highest reward (first enum number) - > lowest (last enum number) : Food -> Drinks -> Materials -> Equipment -> Gear
Highest damage (last enum number) -> lowest (first enum number) : */
[System.Flags]
public enum ResourceType
{
	/// <summary>
	/// Each value is a distinct bit, so a resource can carry several types at once; the numeric
	/// order differs from the declaration order, so list order says nothing about the bit values.
	/// </summary>
	Undefined = 0, Food = 8, Potions = 32, Commodity = 64, Material = 16, Equipment = 4, Drink = 2, Money = 128, Animal = 256, AnimalCorpse = 512
}
