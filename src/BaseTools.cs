/// <summary>
/// Base of the game's tool classes.
/// </summary>
public class BaseTools {
}
