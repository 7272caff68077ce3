/*
 * Static flags pick the program's language pair; ENHU is the fallback when all four flags are
 * false, and every pair except DEHU counts as English.
 */
namespace TormeNia.Main {
class AppConstants {

	public static bool isENRU_VERSION = false;

	public static bool isENDE_VERSION = true;

	public static bool isENSK_VERSION = false;

	public static bool isDEHU_VERSION = false;

	public static bool isENHU_VERSION() {
		bool result = false;
		if (!isENRU_VERSION && !isENDE_VERSION && !isENSK_VERSION && !isDEHU_VERSION)
			result = true;
		return result;
	}

	public static bool isEN() {
		bool result = false;
		if (!isDEHU_VERSION)
            result = true;
		return result;
	}
}}
