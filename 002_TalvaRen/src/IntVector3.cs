/*
 * Serializable integer triple used for grid counts; One() gives (1,1,1) and ToString formats it as
 * (x,y,z), while any constructor call replaces the 100 defaults.
 */
using System;

namespace TalvaRen
{
    
    [Serializable]
    public class IntVector3
    {
        
        public int x = 100;
        public int y = 100;
        public int z = 100;

        public IntVector3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static IntVector3 One()
        {
            return new IntVector3(1, 1, 1);
        }

        public override string ToString()
        {
            return "(" + x + "," + y + "," + z + ")";
        }
    }
}
