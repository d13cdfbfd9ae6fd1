namespace App3.Domain
{public enum PRODUCTTYPE {THREEMAPS,ALLMAPS,MAP_1,MAP_2,MAP_3,MAP_4,MAP_5,MAP_6,PARTY_MAP, ThreeMapUnlock = THREEMAPS, AllMapUnlock = ALLMAPS, PartyMap = PARTY_MAP}
}
