/*
 * Upgrade check whose isUpgradeAvailable always returns false, with no state and no work.
 */
namespace LanleRo
{
    class UpGrade
    {
        public UpGrade()
        {
        }

        public bool isUpgradeAvailable()
        {
            return false;
        }

    }    
}
