/*
 * Plain data holder for one coupon: its image and image address, business ID, title, expiry text,
 * link and ID.
 */
using System.Drawing;

namespace LanleRo
{
    public class Coupon
    {
        public Image cpnImg;
        public string imgURL = string.Empty;
        public int BusinessID;
        public string title = string.Empty;
        public string expiryDate = string.Empty;
        public string couponURL = string.Empty;
        public int ID;
    }
}
