/*
 * Public static limits on holes, links per hole, decks and lead-ins; they are writable.
 */
namespace Galmevo.SPCommon
{
    public class SPVibServerMgr
    {
        public static int MAX_NUM_HOLES = 5000;
        public static int MAX_LINK_PERHOLE = 10;
        public static int MAX_DECKS = 10;
        public static int MAX_LEADINS = 1;
    }

}
