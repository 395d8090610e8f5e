namespace Lanrolin
{
    /// <summary>
    /// The exhibition being entered, as the communication provider gets it.
    /// </summary>
    public class Exhibition
    {
        public ExhibitionData Data { get; private set; }

        public Exhibition(ExhibitionData data)
        {
            Data = data;
        }
    }
}
