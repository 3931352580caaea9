/// <summary>
/// A unit's component whose state goes into the battle save with the unit's, under the
/// component's type name.
/// </summary>
public interface i_unit_component
{
	void write_save_data(PFBinaryWriter writer);
	void read_save_data(PFBinaryReader reader);
}
