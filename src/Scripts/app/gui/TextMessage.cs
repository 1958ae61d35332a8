/*
 * Names the tutorial message IDs. They run without gaps from 80 to 97, and progress steps 0 to 6
 * sit at 81 to 87, so tutorailProgress0 plus a step number n gives the ID of step n.
 */
namespace app
{
    // チュートリアルで出すメッセージの番号(Message_MessageのID)
    public static class TextMessage
    {
        public const int tutorailButton = 80;
        public const int tutorailProgress0 = 81;
        public const int tutorailProgress1 = 82;
        public const int tutorailProgress2 = 83;
        public const int tutorailProgress3 = 84;
        public const int tutorailProgress4 = 85;
        public const int tutorailProgress5 = 86;
        public const int tutorailProgress6 = 87;
        public const int tutorailFinishProgress0 = 88;
        public const int tutorialGetItem = 89;
        public const int tutorialButtonMenu = 90;
        public const int tutorialEquipment = 91;
        public const int tutorialEquipment2 = 92;
        public const int tutorialEquipment3 = 93;
        public const int tutorialEquipment4 = 94;
        public const int tutorialEquipment5 = 95;
        public const int tutorailLastMessage1 = 96;
        public const int tutorailLastMessage2 = 97;
    }
}
