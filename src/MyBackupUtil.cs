/*
 * Declares an internal class that has no members and no behaviour.
 */
namespace TormeNia.Main
{
internal class MyBackupUtil
{
}
}
