/*
 * Floating combat number: Amount writes an integer into the text, Type picks one of three
 * inspector colours, and each frame the object rises. Both setters do nothing when no Text is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UICombatText : MonoBehaviour
    {
        public enum CombatType
        {
            Damage, CriticalDamage, Powerup
        }
        public Text text;
        public Color damageColor = Color.white;
        public Color criticalDamageColor = Color.red;
        public Color powerupColor = Color.green;
        public float translateUpSpeed = 30f;

        /// <summary>
        /// Write-only; for example, setting Amount to 25 shows "25".
        /// </summary>
        public int Amount
        {
            set
            {
                if (text != null)
                    text.text = value.ToString();
            }
        }

        public CombatType Type
        {
            set
            {
                if (text != null)
                {
                    // A value outside the three enum cases leaves the current colour unchanged.
                    switch (value)
                    {
                        case CombatType.Damage:
                            text.color = damageColor;
                            break;
                        case CombatType.CriticalDamage:
                            text.color = criticalDamageColor;
                            break;
                        case CombatType.Powerup:
                            text.color = powerupColor;
                            break;
                    }
                }
            }
        }

        private void Update()
        {
            UpdateLogic();
        }

        /// <summary>
        /// Update only forwards here, so a subclass can override this to change the motion.
        /// </summary>
        protected virtual void UpdateLogic()
        {
            // Scaled by deltaTime, so the text rises translateUpSpeed units a second at any frame rate.
            transform.Translate(Vector3.up * Time.deltaTime * translateUpSpeed);
        }
    }
}
