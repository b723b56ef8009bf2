/*
 * Converts container type names to a flagged enum of container kinds and back, and answers whether
 * a kind may be exploded and whether it has a bar mark. The name-based queries go through getType.
 * An unknown name therefore becomes the value 5 first, which counts as explodable and as having a
 * bar mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Reinforcement
{
    static public class SOFRebarContainerType
    {
        [Flags]
        public enum Type
        {
            RebarSet = 256,
            Moved_RebarSet = 272,
            Moved_RebarSet_Alt = 273,
            Moved_RebarSet_ABS = 274,
            Moved_RebarSet_ABR = 276,
            Moved_RebarSet_Segmented = 277,
            Variable_RebarSet = 288,
            Variable_RebarSet_Alt = 289,
            Polar_RebarSet = 512,
            Radial_RebarSet = 1024,
            Chair = 2049,
            SplittingTensileRein = 2050,
            UserMesh = 2052,
            FreeFormRebar = 2056,
            General = 2184,
        }

        /// <summary>
        /// Case-sensitive linear search over the names. The matching position picks the key, which
        /// relies on Keys and Values enumerating in matching order.
        /// BrareRio_User_Defined_Fabric_Sheet is looked up as BrareRio_Custom_Fabric and yields
        /// UserMesh (2052); any other unknown name yields 5, which is no declared member.
        /// </summary>
        static public Type getType(string name)
        {
            int result = -1;
            int zi = 0;
            foreach( var z in s_RebarContainerTypeNames.Values)
            {
                if( name.Equals( z ))
                {
                    result = (int)(s_RebarContainerTypeNames.Keys.ElementAt(zi));
                    break;
                }
                zi++;
            }

            if (result < 0 && name == "BrareRio_User_Defined_Fabric_Sheet")
            {
                name = "BrareRio_Custom_Fabric";
                result = (int)getType(name);
            }

            if (result < 0)
                result = 5;

            return (Type)result;
        }

        /// <summary>
        /// Radial_RebarSet has no entry in the table, so asking for its name asserts and returns an
        /// empty string.
        /// </summary>
        static public string getName(Type t)
        {
            string zRes;
            if (s_RebarContainerTypeNames.TryGetValue(t, out zRes))
                return zRes;

            Debug.rvt_assert(false);
            return "";
        }

        static public bool isExplodable(Type t)
        {
            return t != Type.Chair && t != Type.SplittingTensileRein;
        }

        static public bool isExplodable( string name)
        {
            return isExplodable(getType(name));
        }

        /// <summary>
        /// False only for UserMesh, so hasBarMark("BrareRio_User_Defined_Fabric_Sheet") is false
        /// through the alias in getType.
        /// </summary>
        static public bool hasBarMark( Type t)
        {
            return t != Type.UserMesh;
        }

        static public bool hasBarMark(string name)
        {
            return hasBarMark(getType(name));
        }
        static readonly Dictionary<Type, string> s_RebarContainerTypeNames = new Dictionary<Type, string>()
        {
            {Type.RebarSet ,"BrareRio_RebarSet" },
            {Type.Moved_RebarSet ,"BrareRio_Moved_RebarSet" },
            {Type.Moved_RebarSet_Alt ,"BrareRio_Moved_RebarSet_Alternate" },
            {Type.Moved_RebarSet_ABS ,"BrareRio_Moved_RebarSet_Alternate_Staggered" },
            {Type.Moved_RebarSet_ABR ,"BrareRio_Moved_RebarSet_Alternate_Reversed" },
            {Type.Moved_RebarSet_Segmented ,"BrareRio_Moved_RebarSet_Segmented" },
            {Type.Variable_RebarSet ,"BrareRio_Variable_RebarSet" },
            {Type.Variable_RebarSet_Alt ,"BrareRio_Variable_RebarSet_Alternate" },
            {Type.Polar_RebarSet ,"BrareRio_Polar_RebarSet" },
            {Type.Chair ,"BrareRio_Chair" },
            {Type.SplittingTensileRein ,"BrareRio_Splitting_TensileBar" },
            {Type.UserMesh ,"BrareRio_Custom_Fabric" },
            {Type.FreeFormRebar ,"BrareRio_FreeForm_Rebar" },
            {Type.General, "BrareRio_General" },
        };
    }
}
