/// <summary>
/// A record that can write itself into the save text. SaveSerializer.writeClassObject calls
/// AppendSaveString between its start and end markers; the reading side is the implementer's own
/// LoadSaveString / static LoadSaveStringA(SaveDeserializer), which must read the same values in
/// the same order.
/// </summary>
public interface ISaveSerializable
{
	void AppendSaveString(SaveSerializer serializer);
}
