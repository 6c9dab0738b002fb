/*
 * Shop currency pack: the player receives amount plus bonus for price.
 */
using System;

namespace BravelandOnline {
[Serializable]
public class CurrencyShopLot {
    public int amount;
    public int bonus;
    public int price;
    public string numPack;

    public int totalAmount { get { return amount + bonus; } }
}
}
