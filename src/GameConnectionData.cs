/// <summary>
/// Base of every game-server answer record. Answers come back either as one record or as a
/// Dictionary&lt;string, GameConnectionData&gt; keyed by section name, and callers downcast them.
/// </summary>
public class GameConnectionData
{
}
