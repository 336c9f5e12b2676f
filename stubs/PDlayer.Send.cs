// Stand-in for the PDlayer.Send sending layer, which writes a card's NCP soft space to the
// receiving card, a device. No card is attached here: it sends nothing and leaves the card as it is.
using Nova.DMLayer.Object.ScanBoard;

namespace PDlayer.Send
{
    public static class ConvertMode
    {
        /// <summary>
        /// Would send the card's NCP soft space to the receiving card; there is none to send to.
        /// </summary>
        public static void UpdateCardSoft(ReceiverCard card)
        {
        }
    }
}
