/*
 * Holds counts of seven resource kinds as individually serialized integer fields, so Unity can
 * edit and store them, and exposes them through a position index from 0 to 6 that follows the
 * order the fields are declared in. Every public operation casts a FreeResourceType to that index
 * and routes through the private Get, Add and Set switches, so the enum's numeric values must line
 * up with the field order. Arithmetic and comparison operators loop over all seven indices and
 * work component by component. TrySubtract does an all-or-nothing withdrawal, and the string
 * helpers build rich-text cost labels.
 */
using System;
using UnityEngine;

namespace Assets.Code
{
    [System.Serializable]
    public struct ResourceAmount
    {
        /// <summary>
        /// Relies on the enum value cast to int matching the field order below, for example 0 for
        /// Wheat and 6 for Tools.
        /// </summary>
        public int Get(FreeResourceType type)
        {
            return Get((int)type);
        }



        /// <summary>
        /// The declaration order of these fields is the index order used by every switch in this
        /// struct, so reordering or inserting fields means updating all three switches and the loop
        /// bound of 7.
        /// </summary>
        [SerializeField]
        int Wheat;

        [SerializeField]
        int Tree;

        [SerializeField]
        int Stone;

        [SerializeField]
        int Charcoal;

        [SerializeField]
        int Gold;

        [SerializeField]
        int Iron;

        [SerializeField]
        int Tools;
        /// <summary>
        /// Any index outside 0 to 6 reads as 0 instead of throwing, so an unmapped enum value looks
        /// like an empty amount.
        /// </summary>
        int Get(int idx)
        {
            switch (idx)
            {
                case 0: return Wheat;
                case 1: return Tree;
                case 2: return Stone;
                case 3: return Charcoal;
                case 4: return Gold;
                case 5: return Iron;
                case 6: return Tools;
            }
            return 0;
        }
        /// <summary>
        /// Like Set, an index outside 0 to 6 is silently ignored. Negative values subtract.
        /// </summary>
        void Add(int idx, int val)
        {
            switch (idx)
            {
                case 0: Wheat += val; break;
                case 1: Tree += val; break;
                case 2: Stone += val; break;
                case 3: Charcoal += val; break;
                case 4: Gold += val; break;
                case 5: Iron += val; break;
                case 6: Tools += val; break;
            }
            return;
        }
        /// <summary>
        /// Mutates this value in place. Because this is a struct, calling it on a copy, such as a
        /// value read from a property, leaves the original unchanged.
        /// </summary>
        public void Add(ResourceAmount r)
        {
            for (int i = 0; i < 7; i++)
            {
                this.Add(i, r.Get(i));
            }
        }


        internal void Add(FreeResourceType t, int v)
        {
            Add((int)t, v);
        }

        internal void Set(int idx, int v)
        {
            switch (idx)
            {
                case 0: Wheat = v; break;
                case 1: Tree = v; break;
                case 2: Stone = v; break;
                case 3: Charcoal = v; break;
                case 4: Gold = v; break;
                case 5: Iron = v; break;
                case 6: Tools = v; break;
            }
            return;
        }

        internal void Set(FreeResourceType t, int v)
        {
            Set((int)t, v);
        }

        /// <summary>
        /// Every comparison is componentwise, so it is not a total order. For example, with Wheat 5
        /// and Tree 0 on one side and Wheat 0 and Tree 5 on the other, both &gt;= and &lt;= are
        /// false.
        /// </summary>
        public static bool operator >=(ResourceAmount c1, ResourceAmount c2)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) < c2.Get(i)) return false;
            }
            return true;
        }

        /// <summary>
        /// Requires every one of the seven components to be strictly greater, including components
        /// that are zero on both sides, so two amounts that differ only in Wheat are never &gt;.
        /// </summary>
        public static bool operator >(ResourceAmount c1, ResourceAmount c2)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) <= c2.Get(i)) return false;
            }
            return true;
        }
        /// <summary>
        /// True only when all seven counts exceed the given number. For example, amount &gt; 0 is
        /// false as soon as any kind is zero.
        /// </summary>
        public static bool operator >(ResourceAmount c1, int a)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) <= a) return false;
            }
            return true;
        }
        public static bool operator <(ResourceAmount c1, int a)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) >= a) return false;
            }
            return true;
        }

        public static bool operator <=(ResourceAmount c1, ResourceAmount c2)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) > c2.Get(i)) return false;
            }
            return true;
        }

        public static bool operator <(ResourceAmount c1, ResourceAmount c2)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) >= c2.Get(i)) return false;
            }
            return true;
        }

        /// <summary>
        /// Compares all seven counts. != is defined as its negation, so exactly one of the two is
        /// true for any pair.
        /// </summary>
        public static bool operator ==(ResourceAmount c1, ResourceAmount c2)
        {
            for (int i = 0; i < 7; i++)
            {
                if (c1.Get(i) != c2.Get(i)) return false;
            }
            return true;
        }

        public static bool operator !=(ResourceAmount c1, ResourceAmount c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Each product is truncated toward zero by the int cast. For example, 7 times 0.5 gives
        /// 3.5, which becomes 3, and -7 times 0.5 becomes -3.
        /// </summary>
        public static ResourceAmount operator *(ResourceAmount c, float s)
        {
            var a = new ResourceAmount();
            for (int i = 0; i < 7; i++)
            {
                a.Set(i, (int)((float)c.Get(i) * s));
            }
            return a;
        }

        /// <summary>
        /// Multiplies matching components, so a zero in either operand zeroes that kind.
        /// </summary>
        public static ResourceAmount operator *(ResourceAmount c, ResourceAmount d)
        {
            var a = new ResourceAmount();
            for (int i = 0; i < 7; i++)
            {
                a.Set(i, c.Get(i) * d.Get(i));
            }
            return a;
        }

        public static ResourceAmount operator -(ResourceAmount c, ResourceAmount d)
        {
            var a = new ResourceAmount();
            for (int i = 0; i < 7; i++)
            {
                a.Set(i, c.Get(i) - d.Get(i));
            }
            return a;
        }

        public static ResourceAmount operator +(ResourceAmount c, ResourceAmount d)
        {
            var a = new ResourceAmount();
            for (int i = 0; i < 7; i++)
            {
                a.Set(i, c.Get(i) + d.Get(i));
            }
            return a;
        }

        /// <summary>
        /// The first pass only checks and the second only applies, so on failure no count has
        /// changed. For example, 5 Wheat minus 7 Wheat returns false and keeps 5.
        /// </summary>
        public bool TrySubtract(ResourceAmount r)
        {
            bool fail = false;
            for (int i = 0; i < 7; i++)
            {
                // A shortfall only counts where the requested amount is positive. A negative entry
                // in r never fails and is added by the second pass.
                if (this.Get(i) - r.Get(i) < 0 && r.Get(i) > 0)
                {
                    fail = true;
                }
            }
            if (!fail)
            {
                for (int i = 0; i < 7; i++)
                {
                    this.Add(i, -r.Get(i));
                }
                return true;
            }
            return false;
        }

        public static ResourceAmount Make(FreeResourceType type, int count)
        {
            var r = new ResourceAmount();
            r.Set(type, count);
            return r;
        }

        /// <summary>
        /// Lists only the kinds whose count is positive. The final Trim removes only whitespace, so
        /// it strips the trailing delimiter only when that delimiter is whitespace.
        /// </summary>
        public string ToString(string delimiter = " ")
        {
            var s = "";
            for (int i = 0; i < 7; i++)
            {
                if(this.Get(i) >0)
                {
                    s += FriendlyName((FreeResourceType)i) + ": " + this.Get(i) + delimiter;
                }
            }
            return s.Trim();
        }

        /// <summary>
        /// Treats this value as the price. Each positive cost entry is written plainly when have
        /// covers it and wrapped in a red color tag when it does not.
        /// </summary>
        public string NeedCost(ResourceAmount have, string delimiter = " ")
        {
            var s = "";
            for (int i = 0; i < 7; i++)
            {
                var need = this.Get(i);
                if (need > 0)
                {
                    var req = FriendlyName((FreeResourceType)i) + ": " + need + delimiter;
                    if (have.Get(i) >= need)
                    {
                        s += req;
                    }
                    else
                    {
                        s += MakeRed(req);
                    }
                }
            }
            return s.Trim();
        }

        /// <summary>
        /// The tag pair is Unity rich-text markup, and it is shown as a color only where the
        /// displaying text supports rich text.
        /// </summary>
        public string MakeRed(string str)
        {
            return "<color=red>" + str + "</color>";
        }

        /// <summary>
        /// Three kinds get fixed display strings. Every other value, including numbers outside the
        /// named enum members, falls back to the enum's own ToString.
        /// </summary>
        public static string FriendlyName(FreeResourceType type) 
        {
            switch (type)
            {
                case FreeResourceType.Tree: return "木头";
                case FreeResourceType.Wheat: return "Food";
                case FreeResourceType.IronOre: return "铁";
            }
            return type.ToString();
        }
    }
}
