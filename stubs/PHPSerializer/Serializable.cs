// Stand-in for the C# PHP-serialize library's custom-serialization interface (see README): a class that
// implements it is written as PHP "C:" data (its own bytes) by PHPSerializer and rebuilt through UnSerialize.

public interface Serializable
{
	byte[] Serialize();
	void UnSerialize(byte[] ss);
}
