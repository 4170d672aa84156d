namespace GolemArcana.Collections.Generic
{
    /// <summary>
    /// Two values held together, each open to change.
    /// </summary>
    public class Pair<A, B>
    {
        public A a;
        public B b;

        public Pair(A a, B b)
        {
            this.a = a;
            this.b = b;
        }
    }
}
