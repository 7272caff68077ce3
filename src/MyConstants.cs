/*
 * Holds shared compile-time constants: three string values naming data-directory modes and
 * thirteen single characters. Being const, each value is inlined at every use, so changing one
 * needs a rebuild of the code that reads it.
 */
namespace TormeNia.Main
{
  public static class MyConstants
  {
    public const string DATA_DIR_MODE_USERHOME = "USERHOME";
    public const string DATA_DIR_MODE_RUNDIR = "RUNDIR";
    public const string DATA_DIR_MODE_SDRUNDIR = "SDRUNDIR";

    public const char CHAR_COLON = ':';
    public const char CHAR_POINT = '.';
    public const char CHAR_SLASH = '/';
    public const char CHAR_d = 'd';
    public const char CHAR_e = 'e';
    public const char CHAR_h = 'h';
    public const char CHAR_k = 'k';
    public const char CHAR_p = 'p';
    public const char CHAR_r = 'r';
    public const char CHAR_s = 's';
    public const char CHAR_t = 't';
    public const char CHAR_u = 'u';
    public const char CHAR_w = 'w';
  }
}
