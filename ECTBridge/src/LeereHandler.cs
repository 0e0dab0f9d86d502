/// <summary>
/// Declares three empty internal classes with no members or behaviour.
/// </summary>
internal class BerichtEventHandler
{
}
internal class FormularEventHandler
{
}
internal class AppProfilZugriff
{
}
