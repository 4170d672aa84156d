namespace GolemArcana.Collections.Generic
{
    /// <summary>
    /// Running minimum and maximum of whole numbers. Min starts at int.MaxValue and Max at
    /// int.MinValue, so the first value sets both.
    /// </summary>
    public class MinMax
    {
        private int min = int.MaxValue;
        private int max = int.MinValue;

        public void AdjustMinMax(int value)
        {
            if (value < min)
            {
                min = value;
            }
            if (value > max)
            {
                max = value;
            }
        }
    }
}
