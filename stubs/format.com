#!/bin/sh
# Stand-in for the Windows program format.com, for tests only: it formats nothing and touches no
# drive. Like format.com it waits for the Enter that DriveFormatter writes to its input, then
# prints the "N percent completed." lines DriveFormatter parses.
read -r _
for n in 0 20 40 60 80 100; do
  echo "$n percent completed."
done
echo "Format of $(eval echo \${$#}) complete."
