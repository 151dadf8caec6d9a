/*
 * Stand-in for shlwapi's StrCmpLogicalW, for Linux: runs of digits compare as numbers and other
 * characters compare without regard to case. Strings are UTF-16.
 */
#include <glib.h>
#include <stddef.h>

#define IS_DIGIT(c) ((c) >= '0' && (c) <= '9')

int StrCmpLogicalW(const gunichar2 *left, const gunichar2 *right)
{
    while (*left && *right)
    {
        if (IS_DIGIT(*left) && IS_DIGIT(*right))
        {
            /* Without leading zeros, the longer run is the larger number. */
            for (; *left == '0'; left++);
            for (; *right == '0'; right++);
            size_t leftDigits = 0, rightDigits = 0;
            for (; IS_DIGIT(left[leftDigits]); leftDigits++);
            for (; IS_DIGIT(right[rightDigits]); rightDigits++);
            if (leftDigits != rightDigits)
                return leftDigits < rightDigits ? -1 : 1;
            for (; leftDigits > 0; leftDigits--, left++, right++)
                if (*left != *right)
                    return *left < *right ? -1 : 1;
        }
        else
        {
            gunichar leftChar = g_unichar_tolower(*left++), rightChar = g_unichar_tolower(*right++);
            if (leftChar != rightChar)
                return leftChar < rightChar ? -1 : 1;
        }
    }
    return (*left != 0) - (*right != 0);
}
