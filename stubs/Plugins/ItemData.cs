// Stand-in for the game's item: its name and the ammo type shared by items of one kind.
public class ItemData
{
    public SharedData m_shared = new SharedData();

    public class SharedData
    {
        public string m_name;
        public string m_ammoType;
    }
}
