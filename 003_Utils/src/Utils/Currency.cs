using TorvaRa;
using UnityEngine;

namespace Utils
{
    public static class Currency
    {
        /// <summary>
        /// The cost depends on the current player level.
        /// </summary>
        public static int AddCatToHouseCost()
        {
            int playerLevel = PlayerLevel.Instance.Level.Value;
            return PlayerDataManager.Instance.House.GetCostOfAddingCatsForLevel(playerLevel);
        }

        /// <summary>
        /// Actions to take by default when a user can't afford an item
        /// </summary>
        public static void OnCannotAfford(ShopItemCost cost)
        {
            OnCannotAfford(cost.CostType, cost.CostAmount);
        }

        /// <summary>
        /// Actions to take by default when a user can't afford an item
        /// </summary>
        public static void OnCannotAfford(ShopItemCost.CostTypes costType, int cost)
        {
            ShopCurrencyPanel.ShowForType(costType);
        }

        /// <summary>
        /// The formula is 7.23 - 1.33 ln x, so x = 1 gives 7.23.
        /// </summary>
        private static float LogarithmicEquation(float x)
        {
            return 7.23f - (1.33f * Mathf.Log(x));
        }

        /// <summary>
        /// Returns the amount of gems it costs to boost a room. Numbers derived from equation given at
        /// https://www.desmos.com/calculator/gxbxihs8y9.
        /// </summary>
        public static int CalculateGemCost(float time)
        {
            // Opposite value count for no time left returns zero in cost
            if(time <= 0)
            {
                return 0;
            }

            // Fractional Additions
            else if(time < 1f)
            {
                if(time >= 0.67f)
                {
                    return 7;
                }
                else if(time >= 0.5f)
                {
                    return 6;
                }
                else if (time >= 0.42f)
                {
                    return 5;
                }
                else if (time >= 0.33f)
                {
                    return 4;
                }
                else if (time >= 0.25)
                {
                    return 3;
                }
                else if (time >= 0.08)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (Mathf.FloorToInt(time * LogarithmicEquation(time)));
            }
        }
    }
}
