#!/usr/bin/env python3
# Writes the sample constant.dat beside this script (run: python3 make_constant_dat.py).
# Format (CPortList.GetConstants), little-endian, records numbered from 1: int16 ndc, int16 nswc,
# 72 chars name, 6 float32 datums (Z0 = d[1]+d[2]+d[5], secondary datum value = d[4]), 4 chars datum
# code, ndc float32 H, ndc float32 G, ndc int16 K; if nswc > 0: float32 SWCM2phase, then nswc float32
# each of rh1, rh2, rt1, rt2, xh1, xh2, xt1, xt2, then nswc int16 k.
import os
import struct

M2, S2, N2, K2, K1, O1, M4, MS4 = 31, 36, 28, 38, 17, 10, 48, 50


def record(name, z0, secondary, consts, m2phase=0.0, swc=()):
    out = struct.pack("<hh", len(consts), len(swc)) + name.ljust(72).encode("ascii")
    out += struct.pack("<6f", 0.0, z0, 0.0, 0.0, secondary, 0.0) + b"ODN\0"
    out += b"".join(struct.pack("<f", h) for h, g, k in consts)
    out += b"".join(struct.pack("<f", g) for h, g, k in consts)
    out += b"".join(struct.pack("<h", k) for h, g, k in consts)
    if swc:
        out += struct.pack("<f", m2phase)
        for i in range(8):                      # rh1 rh2 rt1 rt2 xh1 xh2 xt1 xt2
            out += b"".join(struct.pack("<f", e[i]) for e in swc)
        out += b"".join(struct.pack("<h", e[8]) for e in swc)
    return out


# 1: SAMPLE HARMONIC PORT, the reference constants of the project's notes (also KING'S LYNN's reference)
harmonic = record("SAMPLE HARMONIC PORT", 5.20, -4.93,
                  [(3.00, 320, M2), (1.00, 5, S2), (0.55, 300, N2), (0.28, 5, K2),
                   (0.11, 190, K1), (0.11, 40, O1), (0.12, 200, M4), (0.08, 250, MS4)])
# 2: SAMPLE SHALLOW WATER PORT, a few constituents and one correction entry (harmonic 2 of the M2 phase)
shallow = record("SAMPLE SHALLOW WATER PORT", 3.00, -2.80,
                 [(1.80, 100, M2), (0.60, 140, S2), (0.10, 20, K1), (0.08, 300, O1), (0.15, 60, M4)],
                 100.0, [(0.10, -0.08, 15.0, -12.0, 0.05, 0.04, -10.0, 8.0, 2)])

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "constant.dat"), "wb") as f:
    f.write(harmonic + shallow)
