public class LocationData
{
    public int id;
    public StandData[] Stands;
}
