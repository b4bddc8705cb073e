// Stand-in for torneTec.Common.Foundation of the torneTec EIF framework, which can't be had.
namespace torneTec.Common.Foundation.FundamentalTypes
{
    /// <summary>
    /// Two values.
    /// </summary>
    public class Pair<A, B>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Pair(A first, B second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// The first value.
        /// </summary>
        public A First { get; }

        /// <summary>
        /// The second value.
        /// </summary>
        public B Second { get; }
    }

    /// <summary>
    /// Four values.
    /// </summary>
    public class Quadruple<A, B, C, D>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Quadruple(A first, B second, C third, D fourth)
        {
            First = first;
            Second = second;
            Third = third;
            Fourth = fourth;
        }

        /// <summary>
        /// The first value.
        /// </summary>
        public A First { get; }

        /// <summary>
        /// The second value.
        /// </summary>
        public B Second { get; }

        /// <summary>
        /// The third value.
        /// </summary>
        public C Third { get; }

        /// <summary>
        /// The fourth value.
        /// </summary>
        public D Fourth { get; }
    }
}
