public class SpotData
{
    public int id;
}
