/*
 * Event data for an escaped enemy, carrying only its strength value.
 */
using System;

namespace Dig.Common
{
    public class EnemyEscapedEventArgs : System.EventArgs
    {
        public int EnemyStrength = 1;

        public EnemyEscapedEventArgs(int strength)
        {
            this.EnemyStrength = strength;
        }
    }
}
