/*
 * Defines a class with a parameterless constructor and no members or state.
 */
using System.Windows;

namespace EvdaTia
{
    public class DetectionScript
    {
        public DetectionScript()
        {

        }
    }
}
