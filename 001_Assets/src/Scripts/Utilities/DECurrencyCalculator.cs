using UnityEngine;

public static class DECurrencyCalculator {
    
    static public int TimeToPremiumCurrency(double hours) {
        
        // Non-positive or negligible durations cost nothing, so a zero result here skips the
        // minimum of 1 applied below.
        if (hours <= 1E-09f) {
            return 0;
        }
        
        double result = 0;

        // Rates are tiered: the first hour costs 20 per hour, hours 1 to 24 cost 10, and later
        // hours cost 5; for example, 30 hours gives 20 + 23*10 + 6*5 = 280.
        if (hours <= 1) {
            result = hours * 20;
        } else if (hours <= 24) {
            result = TimeToPremiumCurrency(1) + (hours - 1) * 10.0;
        } else {
            result = TimeToPremiumCurrency(24) + (hours - 24) * 5.0;
        }
        
        // Any positive duration costs at least 1, and the cast truncates fractions.
        result = (result < 1) ? (1) : (result);
        
        return (int)result;
    }

    static public int CurrencyToPremiumCurrency(DECurrencyAmount currencyAmount) {
        if (currencyAmount.currencyType == DECurrencyType.CurrencyP) {
            DEDebug.LogWarning("Calling CurrencyToPremiumCurrency but using premium currency");
            return currencyAmount.amount;
        }
        // LifeForce amounts are scaled by the settings multiplier, and other types by 1.
        return CurrencyToPremiumCurrency((double)currencyAmount.amount) * ((currencyAmount.currencyType != DECurrencyType.LifeForce) ? (1) : (DE.settings.badBlueCostMultiplier));
	}
    
    /// <summary>
    /// Paired breakpoints: xtable must stay ascending and the same length as ytable.
    /// </summary>
    static double[] xtable = new double[] {
        0, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000, 100000, 200000, 500000, 1000000, 2000000, 4000000, 5000000, 10000000, 80000000
    };
    
    static double[] ytable = new double[] {
        1, 5, 7, 9, 12, 14, 16, 18, 21, 23, 25, 125, 178, 336, 600, 867, 1400, 1667, 3333, 24667
    };

    static private int CurrencyToPremiumCurrency (double x) {
        
        if (x <= 1) {
            return 1;
        }
        
        for (int i = 1; i < xtable.Length; ++i) {

            // Interpolates linearly within the bracket, so 1500 gives 5 + (7-5)*0.5 = 6.
            if (x < xtable[i]) {
                double triggerPoint = xtable[i - 1];
                double percentageChangeInX = (x - triggerPoint) / (xtable[i] - xtable[i - 1]);
                
                double y_change = (ytable[i] - ytable[i - 1]);
                return (int)(y_change * percentageChangeInX + ytable[i - 1]);
            }
        }
        
        // At or beyond the last breakpoint, cost grows 598 per million, so these constants must
        // match the tables' final entries.
        double topPointX = 80000000;
        double topPointY = 24667;
        
        double blockFromTopToNewTopInX = 1000000;
        double blockFromTopToNewTopInY = 598;
        
        double crossBlocks = (x - topPointX) / blockFromTopToNewTopInX;
        
        return (int)(crossBlocks * blockFromTopToNewTopInY) + (int)topPointY;
    }

	public static void Test () {
	}
}
