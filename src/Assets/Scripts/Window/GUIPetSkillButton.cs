/*
 * Shows one skill of a pet as a button labelled with the skill name and a rank suffix. Clicking it
 * opens a message box describing the skill's effect value. GUIPetShop calls setup for each of a
 * pet's two skills, and the click handler reads the skill and pet stored there.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using UniRx;

namespace app
{
    public class GUIPetSkillButton : MonoBehaviour
    {
        [SerializeField] Button TargetButton;
        [SerializeField] public GUIMessageBox MessageBox;
        [SerializeField] Text Text;

        MasterTable.PetSkills skill { get; set; }
        PetData.Work pet { get; set; }

        /// <summary>
        /// Returns early on PetSkills.None or a null pet, so earlier text and stored state remain.
        /// The label comes from the Item text table at skill index plus 100.
        /// </summary>
        public void setup(PetData.Work pet, MasterTable.PetSkills skill)
        {
            if (skill == MasterTable.PetSkills.None)
            {
                return;
            }
            if (pet == null)
            {
                return;
            }

            this.skill = skill;
            this.pet = pet;

            Text.text = TextManager.getText(TextManager.Category.Item, (int)skill + 100);
            // Ranks 1, 2 and 3 append C, B and A. Any other rank gets no suffix.
            switch (pet.getSkillRank(skill))
            {
                case 1:
                    Text.text += "[C]";
                    break;
                case 2:
                    Text.text += "[B]";
                    break;
                case 3:
                    Text.text += "[A]";
                    break;
            }
        }
        void activateMessageBox()
        {
            MessageBox.gameObject.SetActive(true);
            MessageBox.enableOK();

            // The skill value is scaled by 100 and shown with one decimal, e.g. 0.125 becomes
            // "12.5". It is substituted for the "[x]" placeholder in the commentary text.
            string value = string.Format("{0:0.0}", MasterTable.getPetSkillValue(skill, pet.getSkillRank(skill), pet.level) * 100);

            MessageBox.text = TextManager.getText(TextManager.Category.ItemCommentary, (int)skill + 100).Replace("[x]", value);

        }
        private void Awake()
        {
            TargetButton.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    activateMessageBox();
                }).AddTo(this.gameObject);
        }
    }
}
