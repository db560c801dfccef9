# Usage: awk -v columns="5 1" -f get_column_values.awk
# Prints the given columns of each input line, tab separated, in the given order.
BEGIN { count = split(columns, numbers, " ") }
{
  line = ""
  for (i = 1; i <= count; i++) line = line (i > 1 ? "\t" : "") $(numbers[i])
  print line
}
