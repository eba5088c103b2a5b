#!/usr/bin/env python3
"""Builds book.zip, personal.zip and data.zip from the .sql files beside this script.
Each zip holds one database file at its root: the core extracts the zip and moves its first file to the target path."""
import os, sqlite3, tempfile, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
# sql file -> (zip, entry name = the file name the core gives it)
TARGETS = {'book.sql': ('book.zip', 'book.db'), 'personal.sql': ('personal.zip', 'data.db3'), 'data.sql': ('data.zip', 'data.db')}

for sql, (zname, entry) in TARGETS.items():
    with tempfile.TemporaryDirectory() as tmp:
        db = os.path.join(tmp, entry)
        con = sqlite3.connect(db)
        with open(os.path.join(HERE, sql), encoding='utf-8') as f:
            con.executescript(f.read())
        con.commit()
        con.close()
        info = zipfile.ZipInfo(entry, (2024, 1, 1, 0, 0, 0))  # fixed date: same input, same zip
        info.compress_type = zipfile.ZIP_DEFLATED
        with open(db, 'rb') as f, zipfile.ZipFile(os.path.join(HERE, zname), 'w') as z:
            z.writestr(info, f.read())
    print(zname)
