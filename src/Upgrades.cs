using UnityEngine;
#nullable enable
public class Upgrades {
    public UpgradeType[] ShopUpgrades => _shopUpgrades;
    public UpgradePrice[] Prices => _shopPrices;
    public Upgrade[] Active => _upgrades;
    public int NumActive => _index;
    public int[] Categories => _categories;

    // Private stuff:

    private int[] _hasUpgrade = new int[(int)UpgradeType.Count];
    private Upgrade[] _upgrades = new Upgrade[(int)UpgradeType.Count];

    /// <summary>
    /// Rows are rarity 0 to 2, and only the first _availableUpgradeCounts[r] entries of each row
    /// are valid.
    /// </summary>
    private int[,] _availableUpgrades = new int[(int)UpgradeRarity.Count,(int)UpgradeType.Count]; // What indexes of upgrades exist for each rarity level
    private int[] _availableUpgradeCounts = new int[(int)UpgradeRarity.Count];

    // Modified during generation so as not to have duplicates:
    private int[,] _generateUpgrades = new int[(int)UpgradeRarity.Count,(int)UpgradeType.Count];
    private int[] _generateUpgradeCounts = new int[(int)UpgradeRarity.Count];

    private int[] _categories = new int[(int)UpgradeCategory.Count];
    private int[] _allCategories = new int[(int)UpgradeCategory.Count];

    private UpgradeType[] _shopUpgrades = null!;
    private UpgradePrice[] _shopPrices = null!;

    private World _world;
    private int _index = 0;

    public Upgrades(World world) {
        // Counts how many unique upgrades exist per category, giving totals to compare owned
        // categories against.
        for (int i = 0; i < world.upgrades.Length; i++) {
            Upgrade upgrade = world.upgrades[i];
            if (upgrade.unique) { // Cannot pick this up more than once
                for (int j = 0; j < upgrade.categories.Length; j++) {
                    _allCategories[(int)(upgrade.categories[j])]++;
                }
            }
        }

        _shopUpgrades = new UpgradeType[3];
        _shopPrices = new UpgradePrice[3];

        _world = world;
    }

    public void Reset() {
        for (int rare = 0; rare < (int)UpgradeRarity.Count; rare++) {
            _availableUpgradeCounts[rare] = 0;
        }

        // Rebuilds the pools by rarity from scratch, so every upgrade, unique or not, becomes
        // available again.
        for (int i = 0; i < (int)UpgradeType.Count; i++) {
            _hasUpgrade[i] = 0;

            var rarity = (int)(_world.upgrades[i].rarity);

            _availableUpgrades[rarity, _availableUpgradeCounts[rarity]] = i;
            _availableUpgradeCounts[rarity]++;
        }

        for (int i = 0; i < _categories.Length; i++) {
            _categories[i] = 0;
        }

        for (int i = 0; i < _upgrades.Length; i++) {
            _upgrades[i] = null!;
        }

        _index = 0;
    }

    public bool HasUpgrade(UpgradeType type) {
        return _hasUpgrade[(int)type] > 0;
    }

    public bool AddUpgrade(Upgrade upgrade) {
        int typeIndex = (int)upgrade.type;
        // Ownership is counted for every upgrade. Non-unique ones stop here and are never removed
        // from the pools.
        _hasUpgrade[typeIndex]++;

        if (!upgrade.unique) {
            return false;
        }

        _upgrades[_index] = upgrade;
        _index++;

        for (int i = 0; i < upgrade.categories.Length; i++) {
            _categories[(int)upgrade.categories[i]]++;
        }

        // Remove the upgrade from the list so it does not re-appear
        var rare = (int)upgrade.rarity;
        int len = _availableUpgradeCounts[rare];
        for (int i = 0; i < len; i++) {
            if (_availableUpgrades[rare, i] == typeIndex) {
                // Swap-remove: the last valid entry overwrites the match, and the count shrinks by
                // one below.
                _availableUpgrades[rare, i] = _availableUpgrades[rare, len - 1];
                break;
            }
        }
        _availableUpgradeCounts[rare]--;

        // If they got upgrade that affects this shop, actually affect it...
        if (upgrade.type == UpgradeType.CreditCard || upgrade.type == UpgradeType.SafetyPin) {
            for (var i = 0; i < _shopUpgrades.Length; i++) {
                if (_shopUpgrades[i] == UpgradeType.Count) continue;
                var shopUpgrade = _world.upgrades[(int)_shopUpgrades[i]];

                if (upgrade.type == UpgradeType.SafetyPin) {
                    if (shopUpgrade.price.allowLife) {
                        _shopPrices[i].coins = 0;
                        _shopPrices[i].lifes = shopUpgrade.price.lifes;
                    }
                } else if (upgrade.type == UpgradeType.CreditCard && shopUpgrade.price.allowCoin
                           && !(shopUpgrade.price.allowLife && HasUpgrade(UpgradeType.SafetyPin))) {
                    // 80% of the base price, truncated; for example, 25 coins becomes 20.
                    _shopPrices[i].coins = (int)(shopUpgrade.price.coins * 0.8f);
                }
            }
        } else {
            // The return value tells whether the current shop prices changed.
            return false;
        }

        return true;
    }

    public void Generate(ShopType type, float[] rarities) {
        // Copy available upgrades to regenerate from for unlimited shop-buying
        for (int rarity = 0; rarity < (int)UpgradeRarity.Count; rarity++) {
            _generateUpgradeCounts[rarity] = _availableUpgradeCounts[rarity];

            for (int i = 0; i < _generateUpgradeCounts[rarity]; i++) {
                _generateUpgrades[rarity, i] = _availableUpgrades[rarity, i];
            }
        }

        if (type == ShopType.Starter) {
            for (var i = 0; i < _shopPrices.Length; i++) {
                _shopPrices[i].coins = 0;
                _shopPrices[i].lifes = 0;
            }
        }

        for (var i = 0; i < _shopUpgrades.Length; i++) {
            // The rarities array holds cumulative thresholds: p <= rarities[0] gives rarity 0, p
            // <= rarities[1] gives rarity 1, and anything else gives rarity 2.
            float p = UnityEngine.Random.value;
            int rarity = 0;

            // This can actually be simplified to a binary search on what bucket the value goes in,
            // each then subtracting the threshold if its above that threshold, but honestly its
            // only like 4 comparisons so who gives a shit
            
            if (p <= rarities[0]) {
                rarity = 0;
            } else if (p <= rarities[1]) {
                rarity = 1;
            } else {
                rarity = 2;
            }
            
            while (true) {
                // An empty pool falls back to the next lower rarity. If even rarity 0 is empty,
                // the remaining slots are filled with UpgradeType.Count, which marks them as
                // empty.
                if (_generateUpgradeCounts[rarity] == 0) {
                    if (rarity == 0) {
                        for (var k = i; k < _shopUpgrades.Length; k++) {
                            _shopUpgrades[k] = UpgradeType.Count;
                        }
                        return;
                    }
                    rarity--;
                    continue;
                }
                break;
            }
                
            // Get a random upgrade based on rarity:
            int max = _generateUpgradeCounts[rarity];
            int j = UnityEngine.Random.Range(0, max);

            int upgradeIndex = _generateUpgrades[rarity, j];
            Upgrade upgrade = _world.upgrades[upgradeIndex];

            // In scavenger mode they are "adventures" so can duplicate
            if (type == ShopType.Starter) {
                // Scavenger rerolls until it finds a unique upgrade, where the pool still holds one.
                bool anyUnique = false;
                for (int k = 0; k < max; k++)
                    anyUnique |= _world.upgrades[_generateUpgrades[rarity, k]].unique;
                while (anyUnique && !upgrade.unique) {
                    j = UnityEngine.Random.Range(0, max);
                    upgradeIndex = _generateUpgrades[rarity, j];
                    upgrade = _world.upgrades[upgradeIndex];
                }
            }

            _shopUpgrades[i] = upgrade.type;

            // Remove upgrade if it can only be obtained once
            if (upgrade.unique) {
                _generateUpgradeCounts[rarity]--;
                // Swap-removes the pick from this shop's copy so it cannot be offered twice.
                _generateUpgrades[rarity, j] = _generateUpgrades[rarity, max - 1];
            }

            // In a regular shop, prices are set from the upgrade
            if (type == ShopType.Regular) {
                float priceDiscountMod = 1;
                // Credit Card gives a 20% coin discount, truncated.
                if (HasUpgrade(UpgradeType.CreditCard)) {
                    priceDiscountMod = 0.8f;
                }

                if (upgrade.price.allowCoin) {
                    _shopPrices[i].coins = (int)(upgrade.price.coins * priceDiscountMod);
                } else {
                    _shopPrices[i].coins = 0;
                }

                if (upgrade.price.allowLife) {
                    _shopPrices[i].lifes = upgrade.price.lifes;

                    // Safety Pin makes life-priced upgrades free of coins
                    if (HasUpgrade(UpgradeType.SafetyPin)) {
                        _shopPrices[i].coins = 0;
                    }
                } else {
                    _shopPrices[i].lifes = 0;
                }
            }
        }
    }
}
