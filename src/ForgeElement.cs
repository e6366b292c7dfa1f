// A sword's element. Iron is the plain steel every non-element relic reports, and it is the same value as None.
public enum ForgeElement { None = 0, Iron = None, Fire, Water, Growth, Earth, Lightning }
