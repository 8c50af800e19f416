/*
 * Pairs a PhotonPlayer with an integer damage amount; equality, hashing and ordering all use only
 * the amount, so two players with the same damage compare as equal and a sorted list runs from
 * highest damage to lowest.
 */
using UnityEngine;

public class Damage : System.IEquatable<Damage>, System.IComparable<Damage>
{
    private PhotonPlayer _player;
    private int _damage;

    public Damage(PhotonPlayer player, int damage)
    {
        set_player(player);
        set_damage(damage);
    }

    public PhotonPlayer get_player() {
        return _player;
    }
    public void set_player(PhotonPlayer player) {
        _player = player;
    }
    public int get_damage() {
        return _damage;
    }
    public void set_damage(int damage) {
        _damage = damage;
    }
        
    public override string ToString()
    {
        // The text shows only the player's name, not the damage amount.
        return this.get_player().name;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        Damage objAsPart = obj as Damage;
        if (objAsPart == null) return false;
        else return Equals(objAsPart);
    }
    public int CompareTo(Damage comparePart)
    {
        if (comparePart == null)
            return -1;

        else
            return comparePart.get_damage().CompareTo(this.get_damage());
    }
    public override int GetHashCode()
    {
        return this.get_damage();
    }
    public bool Equals(Damage other)
    {
        if (other == null) return false;
        return (this.get_damage().Equals(other.get_damage()));
    }
}
