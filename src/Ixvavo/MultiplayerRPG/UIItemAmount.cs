/*
 * Amount prompt: Show resets the field to 0, the user types a number, and OnEnterAmount passes the
 * stored item and the parsed amount to onEnterAmount before hiding.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIItemAmount : UIBase
    {
        public delegate void OnEnterAmountEvent(CharacterItem item, int amount);

        public InputField amountField;
        public OnEnterAmountEvent onEnterAmount;

        public CharacterItem item;
        private int amount;

        public int Amount
        {
            get
            {
                if(amountField != null)
                {
                    // int.TryParse writes 0 to amount on failure, so an empty or non-numeric field
                    // yields 0 rather than the last value.
                    if(int.TryParse(amountField.text, out amount))
                        return amount;
                }
                return amount;
            }
            set
            {
                amount = value;
                if(amountField != null)
                    amountField.text = string.Empty + amount;
            }
        }

        public override void Show()
        {
            Amount = 0;
            base.Show();
        }

        public void Show(CharacterItem item)
        {
            this.item = item;
            Show();
        }

        public void OnEnterAmount()
        {
            if (onEnterAmount != null)
                onEnterAmount.Invoke(item, Amount);
            Hide();
        }
    }
}
