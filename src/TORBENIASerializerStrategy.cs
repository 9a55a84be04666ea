/// <summary>
/// The TORBENIA name of FSGSerializerStrategy: data written with one reads back with the other.
/// </summary>
public class TORBENIASerializerStrategy : FSGSerializerStrategy
{
}
