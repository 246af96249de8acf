/*
 * Scales attack points by a multiplier for each attacker/target pair, read from the attacker's
 * spreadsheet and cached in a static dictionary. Strings "attack_bonus_0", "attack_bonus_1" and so
 * on are read until one is missing. Each holds comma-separated names and a percentage. When a name
 * matches one of the target's "class" entries or its niceNameTextId, that entry's multiplier
 * becomes the result, and later matches replace earlier ones.
 */
using System;
using System.Collections.Generic;
using Priralin;

public static class DEAttackBonusSystem
{
    private static Dictionary<int, float> cachedResults = new Dictionary<int, float>();

    public static float ApplyMultiplier( float attackPoints, DEObject attacker, DEObject target )
    {
        if( attacker == null || target == null ) {
            DEDebug.LogWarning( "DEAttackBonusSystem.CalcAttackMultiplier - null pointer" );
            return attackPoints;
        }

        float result = GetCachedResult( attacker, target );

        return attackPoints * result;
    }

    private static float GetCachedResult( DEObject attacker, DEObject target )
    {
        //Check cache
        int lookupIndex = unchecked( ( ( ( attacker.objectTypeId.GetHashCode() * 397 ) ^ attacker.level ) * 397 ^ target.objectTypeId.GetHashCode() ) * 397 ^ target.level );
        if( !cachedResults.ContainsKey( lookupIndex ) ) {
            lock( cachedResults ) {
                cachedResults.Add( lookupIndex, CalcAttackMultiplier( attacker, target ) );
            }
        }
        return cachedResults[lookupIndex];
    }

    private static float CalcAttackMultiplier( DEObject attacker, DEObject target )
    {
        float result = 1;

        //Look for class of the target
        string[] targetCategories = GetClasses( target );

        //Look if any of the attacker's multipliers check out
        int i = 0;
        string attackerAttackBonus;
        while( (attackerAttackBonus = attacker.spreadsheet.GetString( "attack_bonus_" + i )) != null ) {
            bool multiplierApplies = false;

            string[] names;
            float multiplier;
            GetNamesAndMultiplier( attackerAttackBonus, out names, out multiplier );

            //Category
            for( int j = 0; j < names.Length; j++ ) {
                for( int k = 0; k < targetCategories.Length; k++ ) {
                    if( targetCategories[k] == names[j] ) {
                        multiplierApplies = true;
                        break;
                    }
                }

                //Nice name
                if( names[j] == target.spreadsheet.niceNameTextId ) {
                    multiplierApplies = true;
                }

                if( multiplierApplies ) {
                    break;
                }
            }

            if( multiplierApplies ) {
                result = multiplier;
            }
            ++i;
        }

        return result;
    }

    private static void GetNamesAndMultiplier( string s, out string[] names, out float multiplier )
    {
        // "Infantry, 50%" becomes "Infantry, 50" and splits to ["infantry", "50"]; "50" parses, so
        // the multiplier is 1.5 and names is ["infantry"]. If several entries parse, the last one
        // sets the multiplier, and the index steps back after each removal so the shifted entry is
        // still checked.
        s = s.Replace( "%", string.Empty );
        multiplier = 1;
        names = GetLowercaseSplitArray( s );
        for( int j = 0; j < names.Length; j++ ) {
            float parsed;
            if( float.TryParse( names[j], out parsed ) ) {
                multiplier = 1 + parsed * 0.01f;
                List<string> newNames = new List<string>( names );
                newNames.RemoveAt( j );
                names = newNames.ToArray();
                --j;
            }
        }
    }

    private static string[] GetClasses( DEObject o )
    {
        return GetLowercaseSplitArray( o.spreadsheet.GetString( "class" ) );
    }

    private static string[] GetLowercaseSplitArray( string s )
    {
        // A missing string yields an empty array, so an object with no "class" matches no
        // category.
        if( s == null ) {
            return new string[] { };
        }

        string[] result = s.Split( new char[] { ',' } );

        for( int i = 0; i < result.Length; i++ ) {
            result[i] = result[i].ToLower().Trim();
        }

        return result;
    }
}
