// Stand-in for the host's (Multimedia Fusion 2's) record types that Module1 and ThreadReady
// take pointers to. The host is not rebuilt: the code only passes these pointers on and reads
// and writes at byte offsets from them, so each record is a plain empty struct here.
public struct mv { }
public struct tagEDATA_V1 { }
public struct tagRDATA { }
public struct LO { }
public struct OI { }
public struct tagRECT { }
public struct HMENU__ { }
public struct infosEventsV2 { }
public struct paramExt { }
public struct tagLOGFONTA { }
public struct RunHeader { }
public struct tagCOB { }
public struct CRunApp { }
public struct cSurface { }
