/*
 * Purchase manager whose products grant an amount of money plus item amounts.
 */
using Ixvavo.UnityIAP;

namespace Ixvavo.MultiplayerRPG
{
    public class GameIAPManager : IAPManager<GameIAPProduct>
    {
    }

    public class GameIAPProduct : BaseIAPProduct
    {
        public int money;
        public ItemAmount[] items;
    }
}
